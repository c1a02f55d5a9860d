// Stand-in for the GitHub Enterprise REST api v3 under /api/v3 (the routes Octokit calls for the program).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace HostServer
{
    public static class GitHubEnterprise
    {
        private static IResult Error(int status, string message) => Results.Json(new { message, documentation_url = "https://docs.github.com/enterprise/rest" }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            var api = app.MapGroup("/api/v3").Authenticated(store, () => Error(401, "Bad credentials"));
            api.MapGet("/user", (HttpContext c) => Results.Json(User(c.Caller(), c.Request)));
            api.MapGet("/user/emails", (HttpContext c) => Results.Json(new[] { new { email = c.Caller().Email, primary = true, verified = true, visibility = "public" } }));
            api.MapGet("/user/orgs", (HttpContext c) => Page(c, MemberOf(store, c.Caller()), g => Org(g, c.Request)));
            // Only repositories owned by the caller are returned. GitHub by default also lists
            // those the caller collaborates on or reaches through an organization.
            api.MapGet("/user/repos", (HttpContext c) => Page(c, store.ReposOf(c.Caller().Name), r => Repo(store, r, c.Request)));
            api.MapGet("/user/subscriptions", (HttpContext c) => Page(c, c.Caller().Follows.Select(f => f.Split('/')).Select(f => store.FindRepo(f[0], f[1]))
                .Where(r => r != null && store.CanRead(c.Caller(), r)).ToList(), r => Repo(store, r, c.Request)));
            api.MapGet("/orgs/{org}/repos", (HttpContext c, string org) => store.FindGroup(org) is Group g
                ? Page(c, store.ReposOf(g.Key).Where(r => store.CanRead(c.Caller(), r)).ToList(), r => Repo(store, r, c.Request))
                : Error(404, "Not Found"));
            // A missing q is searched as empty and matches every repository the caller can read,
            // whereas GitHub answers a search without q with 422.
            api.MapGet("/search/repositories", (HttpContext c, string q) => Search(store, c, q ?? ""));
            api.MapPost("/user/repos", (Func<HttpContext, Task<IResult>>)(c => Create(store, c, c.Caller().Name)));
            api.MapPost("/orgs/{org}/repos", async (HttpContext c, string org) => store.FindGroup(org) is Group g
                ? (store.IsMember(c.Caller(), g.Key) ? await Create(store, c, g.Key) : Error(403, "You need admin access to the organization"))
                : Error(404, "Not Found"));
        }

        private static List<Group> MemberOf(Store store, User u) => store.Locked(() => store.Groups.Where(g => g.Members.Any(m => Store.Same(m, u.Name))).ToList());

        /// <summary>Terms and user:/org: qualifiers, separated by spaces or plus signs; the terms match the name.</summary>
        private static IResult Search(Store store, HttpContext c, string q)
        {
            var parts = q.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            var owners = parts.Where(p => p.StartsWith("user:") || p.StartsWith("org:")).Select(p => p.Substring(p.IndexOf(':') + 1)).ToList();
            var terms = parts.Where(p => !p.Contains(':')).ToList();
            var found = store.Locked(() => store.Repos.ToList())
                .Where(r => store.CanRead(c.Caller(), r) && (owners.Count == 0 || owners.Any(o => Store.Same(o, r.Owner)))
                    && terms.All(t => r.Name.Contains(t, StringComparison.OrdinalIgnoreCase))).ToList();
            var (page, size) = Paging(c.Request);
            return Results.Json(new { total_count = found.Count, incomplete_results = false, items = found.Skip((page - 1) * size).Take(size).Select(r => Repo(store, r, c.Request)).ToArray() });
        }

        private static async Task<IResult> Create(Store store, HttpContext c, string owner)
        {
            var body = await Server.Body(c.Request);
            var name = (string)body?["name"];
            if (string.IsNullOrWhiteSpace(name)) return Error(422, "Repository creation failed.");
            var r = store.AddRepo(owner, name, (bool?)body["private"] ?? false, (string)body["description"], "git", name);
            return r == null ? Error(422, "Repository creation failed.") : Results.Json(Repo(store, r, c.Request), statusCode: 201);
        }

        /// <summary>
        /// per_page has no upper bound here, whereas GitHub caps it at 100.
        /// </summary>
        private static (int page, int size) Paging(HttpRequest req) => (Math.Max(1, Server.Query(req, "page", 1)), Math.Max(1, Server.Query(req, "per_page", 30)));

        /// <summary>One page of a list, with a Link header naming the next page while there is one.</summary>
        private static IResult Page<T>(HttpContext c, List<T> all, Func<T, object> map)
        {
            var (page, size) = Paging(c.Request);
            if (page * size < all.Count)
            {
                var query = c.Request.Query.ToDictionary(q => q.Key, q => (string)q.Value);
                query["page"] = (page + 1).ToString();
                query["per_page"] = size.ToString();
                // Only a next link is sent, whereas GitHub's Link header also names the prev,
                // first and last pages where they apply.
                c.Response.Headers["Link"] = $"<{Server.BaseUrl(c.Request)}{c.Request.Path}{QueryString.Create(query)}>; rel=\"next\"";
            }
            return Results.Json(all.Skip((page - 1) * size).Take(size).Select(map).ToArray());
        }

        private static object User(User u, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            return new { login = u.Name, id = u.Id, name = u.DisplayName, email = u.Email, type = "User", avatar_url = $"{b}/avatars/{u.Name}", url = $"{b}/api/v3/users/{u.Name}", html_url = $"{b}/{u.Name}" };
        }

        private static object Org(Group g, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            return new { login = g.Key, id = g.Id, description = g.Description, avatar_url = $"{b}/avatars/{g.Key}", url = $"{b}/api/v3/orgs/{g.Key}" };
        }

        private static object Repo(Store store, Repo r, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            var owner = store.FindUser(r.Owner) is User u ? User(u, req) : store.FindGroup(r.Owner) is Group g ? new { login = g.Key, id = g.Id, name = g.Name, email = (string)null, type = "Organization", avatar_url = $"{b}/avatars/{g.Key}", url = $"{b}/api/v3/orgs/{g.Key}", html_url = $"{b}/{g.Key}" } : null;
            return new
            {
                id = r.Id, name = r.Slug, full_name = r.FullName, owner, @private = r.IsPrivate, description = r.Description, language = r.Language,
                html_url = $"{b}/{r.FullName}", url = $"{b}/api/v3/repos/{r.FullName}", clone_url = $"{b}/{r.FullName}.git", ssh_url = $"git@{req.Host.Host}:{r.FullName}.git",
                created_at = r.Created, updated_at = r.Created, pushed_at = r.Created
            };
        }
    }
}
