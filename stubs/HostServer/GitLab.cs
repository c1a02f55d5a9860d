// Stand-in for GitLab's REST api v4 under /api/v4 and its OAuth password grant (POST /oauth/token).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace HostServer
{
    public static class GitLab
    {
        /// <summary>OAuth tokens handed out by /oauth/token, each for its user.</summary>
        private static readonly ConcurrentDictionary<string, User> AccessTokens = new ConcurrentDictionary<string, User>();

        private static IResult Error(int status, object message) => Results.Json(new { message }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/oauth/token", async (HttpContext c) =>
            {
                var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
                var body = form == null ? await Server.Body(c.Request) : null;
                string Field(string name) => form != null ? (string)form[name] : (string)body?[name];
                var user = store.FindUser(Field("username") ?? "");
                if (Field("grant_type") != "password" || user == null || user.Password != Field("password"))
                    return Results.Json(new { error = "invalid_grant", error_description = "The provided authorization grant is invalid, expired, revoked, does not match the redirection URI used in the authorization request, or was issued to another client." }, statusCode: 400);
                var token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
                AccessTokens[token] = user;
                // The token is kept until the process ends, so the 7200-second expires_in is never
                // enforced, whereas GitLab rejects expired OAuth tokens.
                return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 7200, scope = Field("scope") ?? "api", created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
            });

            var api = app.MapGroup("/api/v4").AddEndpointFilter(async (ctx, next) =>
            {
                var request = ctx.HttpContext.Request;
                var token = (string)request.Headers["PRIVATE-TOKEN"];
                string auth = request.Headers.Authorization;
                var bearer = auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7) : null;
                var user = bearer != null && AccessTokens.TryGetValue(bearer, out var u) ? u : store.Authenticate("Bearer " + (token ?? bearer));
                if (user == null) return Error(401, "401 Unauthorized");
                ctx.HttpContext.Items["user"] = user;
                return await next(ctx);
            });
            api.MapGet("/user", (HttpContext c) => Results.Json(User(c.Caller(), c.Request)));
            api.MapGet("/groups", (HttpContext c, bool? owned) => Page(c, store.Locked(() => store.Groups.Where(g => owned != true || g.Members.Any(m => Store.Same(m, c.Caller().Name))).ToList()), g => Group(g, c.Request)));
            api.MapGet("/groups/{id}/projects", (HttpContext c, string id, string search) => FindGroup(store, id) is Group g
                ? Page(c, Matching(store.ReposOf(g.Key).Where(r => store.CanRead(c.Caller(), r)), search), r => Project(store, r, c.Request))
                : Error(404, "404 Group Not Found"));
            api.MapGet("/projects", (HttpContext c, bool? owned, string search) =>
                Page(c, Matching(store.Locked(() => store.Repos.ToList()).Where(r => owned == true ? store.IsMember(c.Caller(), r.Owner) : store.CanRead(c.Caller(), r)), search), r => Project(store, r, c.Request)));
            api.MapPost("/projects", (Func<HttpContext, Task<IResult>>)(c => Create(store, c)));
        }

        private static Group FindGroup(Store store, string id) => int.TryParse(id, out var n) ? store.Locked(() => store.Groups.FirstOrDefault(g => g.Id == n)) : store.FindGroup(id);

        private static List<Repo> Matching(IEnumerable<Repo> repos, string search) =>
            repos.Where(r => string.IsNullOrEmpty(search) || r.Name.Contains(search, StringComparison.OrdinalIgnoreCase) || r.Slug.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();

        private static async Task<IResult> Create(Store store, HttpContext c)
        {
            // Only a JSON body is read, so fields sent form-encoded or in the query string leave
            // the name blank, though GitLab's API accepts them there too.
            var body = await Server.Body(c.Request);
            var name = (string)body?["name"];
            if (string.IsNullOrWhiteSpace(name)) return Error(400, new { name = new[] { "can't be blank" } });
            var owner = c.Caller().Name;
            if (body["namespace_id"] != null)
            {
                var g = FindGroup(store, body["namespace_id"].ToString());
                if (g == null) return Error(404, "404 Namespace Not Found");
                if (!store.IsMember(c.Caller(), g.Key)) return Error(403, "403 Forbidden");
                owner = g.Key;
            }
            // Any visibility other than public, including internal or no value, is stored as
            // private, whereas GitLab keeps internal as a level of its own.
            var r = store.AddRepo(owner, name, (string)body["visibility"] != "public", (string)body["description"], "git", (string)body["path"]);
            return r == null ? Error(400, new { name = new[] { "has already been taken" }, path = new[] { "has already been taken" } }) : Results.Json(Project(store, r, c.Request), statusCode: 201);
        }

        /// <summary>One page (page, per_page up to 100) with GitLab's X-Total, X-Total-Pages, X-Page, X-Per-Page, X-Next-Page headers.</summary>
        private static IResult Page<T>(HttpContext c, List<T> all, Func<T, object> map)
        {
            var size = Math.Clamp(Server.Query(c.Request, "per_page", 20), 1, 100);
            var page = Math.Max(1, Server.Query(c.Request, "page", 1));
            var pages = Math.Max(1, (all.Count + size - 1) / size);
            var h = c.Response.Headers;
            h["X-Total"] = all.Count.ToString();
            h["X-Total-Pages"] = pages.ToString();
            h["X-Page"] = page.ToString();
            h["X-Per-Page"] = size.ToString();
            // Unlike GitLab, this sends no X-Prev-Page or Link header.
            h["X-Next-Page"] = page < pages ? (page + 1).ToString() : "";
            return Results.Json(all.Skip((page - 1) * size).Take(size).Select(map).ToArray());
        }

        /// <summary>
        /// State is always active and avatar_url always null, whereas GitLab reports each user's
        /// own.
        /// </summary>
        private static object User(User u, HttpRequest req) => new
        {
            id = u.Id, username = u.Name, name = u.DisplayName, email = u.Email, state = "active", avatar_url = (string)null, web_url = $"{Server.BaseUrl(req)}/{u.Name}"
        };

        /// <summary>
        /// Every group reports private visibility and a null avatar, whereas GitLab gives each
        /// group's own.
        /// </summary>
        private static object Group(Group g, HttpRequest req) => new
        {
            id = g.Id, name = g.Name, path = g.Key, full_name = g.Name, full_path = g.Key, description = g.Description ?? "", visibility = "private",
            web_url = $"{Server.BaseUrl(req)}/groups/{g.Key}", avatar_url = (string)null
        };

        private static object Project(Store store, Repo r, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            var g = store.FindGroup(r.Owner);
            var u = g == null ? store.FindUser(r.Owner) : null;
            return new
            {
                id = r.Id, name = r.Name, path = r.Slug, path_with_namespace = r.FullName, description = r.Description, visibility = r.IsPrivate ? "private" : "public",
                web_url = $"{b}/{r.FullName}", http_url_to_repo = $"{b}/{r.FullName}.git", ssh_url_to_repo = $"git@{req.Host.Host}:{r.FullName}.git", avatar_url = (string)null,
                owner = u == null ? null : new { id = u.Id, username = u.Name, name = u.DisplayName },
                @namespace = new { id = g?.Id ?? u?.Id ?? 0, name = g?.Name ?? u?.DisplayName, path = r.Owner, kind = g == null ? "user" : "group", full_path = r.Owner }
            };
        }
    }
}
