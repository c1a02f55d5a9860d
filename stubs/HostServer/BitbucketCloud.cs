// Stand-in for the Bitbucket Cloud REST api, 2.0 and 1.0 (the routes the program's clients call).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace HostServer
{
    public static class BitbucketCloud
    {
        private static IResult Error(int status, string message) => Results.Json(new { type = "error", error = new { message } }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            Func<IResult> refuse = () => Error(401, "Invalid credentials");
            // Access tokens here run out after a number of uses, not after a span of time as
            // Bitbucket's do: for the user whose token matches the Bearer header, TokenUses is
            // read and then lowered. A count of 2 therefore lets two calls through, the third gets
            // the expired-token error, and so does every later call, since the count keeps
            // dropping below zero.
            var v2 = app.MapGroup("/2.0").AddEndpointFilter(async (ctx, next) =>
                store.Locked(() => store.Users.FirstOrDefault(u => u.Token != null && ctx.HttpContext.Request.Headers.Authorization.ToString() == "Bearer " + u.Token && u.TokenUses-- <= 0)) != null
                    ? Error(401, "Access token expired. Use your refresh token to obtain a new access token.")
                    : await next(ctx)).Authenticated(store, refuse);
            v2.MapGet("/user", (HttpContext c) => Profile(c.Caller(), c.Request));
            v2.MapGet("/user/emails", (HttpContext c) => Page(c.Request, new[] { c.Caller() }.ToList(), u => new { type = "email", email = u.Email, is_primary = true, is_confirmed = true }));
            v2.MapGet("/user/workspaces", (HttpContext c, string role) =>
            {
                var u = c.Caller();
                var all = new[] { new { administrator = true, slug = u.Name, uuid = u.Uuid } }
                    .Concat(store.Locked(() => store.Groups.Where(g => g.Members.Any(m => Store.Same(m, u.Name))).ToList())
                        .Select(g => new { administrator = false, slug = g.Key, uuid = g.Uuid }))
                    .Where(w => role != "owner" || w.administrator).ToList();
                var b = Server.BaseUrl(c.Request);
                return Page(c.Request, all, w => new
                {
                    type = "workspace_access", w.administrator,
                    workspace = new { type = "workspace", w.slug, uuid = "{" + w.uuid + "}", links = new { self = new { href = $"{b}/2.0/workspaces/{w.slug}" }, avatar = new { href = $"{b}/avatars/{w.slug}" } } }
                });
            });
            v2.MapGet("/users/{user}", (HttpContext c, string user) => store.FindUser(user) is User u ? Profile(u, c.Request) : Error(404, $"{user} not found"));
            v2.MapGet("/repositories/{owner}", (HttpContext c, string owner, string q) =>
            {
                var name = OwnerName(store, owner);
                if (name == null) return Error(404, $"No workspace with identifier '{owner}'.");
                var filter = "";
                if (!string.IsNullOrEmpty(q))
                {
                    var m = Regex.Match(q, "^\\s*name\\s*~\\s*\"(.*)\"\\s*$");
                    if (!m.Success) return Error(400, $"Invalid query: {q}");
                    filter = m.Groups[1].Value;
                }
                var repos = store.ReposOf(name).Where(r => store.CanRead(c.Caller(), r) && r.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
                return Page(c.Request, repos, r => Repo(store, r, c.Request));
            });
            v2.MapGet("/repositories/{owner}/{slug}", (HttpContext c, string owner, string slug) =>
                Find(store, c, owner, slug) is Repo r ? Results.Json(Repo(store, r, c.Request)) : Error(404, $"Repository {owner}/{slug} not found"));
            v2.MapPost("/repositories/{owner}/{slug}", async (HttpContext c, string owner, string slug) =>
            {
                var name = OwnerName(store, owner);
                if (name == null) return Error(404, $"No workspace with identifier '{owner}'.");
                if (!store.IsMember(c.Caller(), name)) return Error(403, "You do not have permission to create a repository here.");
                var body = await Server.Body(c.Request);
                var r = store.AddRepo(name, (string)body?["name"] ?? slug, (bool?)body?["is_private"] ?? false, (string)body?["description"], (string)body?["scm"], slug);
                return r == null ? Error(400, "Repository with this Slug and Owner already exists.") : Results.Json(Repo(store, r, c.Request));
            });
            var prs = v2.MapGroup("/repositories/{owner}/{slug}/pullrequests");
            prs.MapGet("", (HttpContext c, string owner, string slug) =>
                Find(store, c, owner, slug) is Repo r ? Page(c.Request, r.PullRequests, p => PullRequest(store, r, p, c.Request)) : Error(404, "Repository not found"));
            prs.MapGet("/{id:int}/comments", (HttpContext c, string owner, string slug, int id) =>
                FindPr(store, c, owner, slug, id) is PullRequest p ? Page(c.Request, p.Comments, m => Comment(store, m, c.Request)) : Error(404, "Pull request not found"));
            prs.MapPost("/{id:int}/comments", async (HttpContext c, string owner, string slug, int id) =>
            {
                if (!(FindPr(store, c, owner, slug, id) is PullRequest p)) return Error(404, "Pull request not found");
                var body = await Server.Body(c.Request);
                var text = (string)body?["content"]?["raw"];
                if (string.IsNullOrEmpty(text)) return Error(400, "content.raw: This field is required.");
                var m = store.AddComment(p, c.Caller().Name, text, (int?)body["parent"]?["id"] ?? 0, (string)body["inline"]?["path"]);
                return Results.Json(Comment(store, m, c.Request), statusCode: 201);
            });
            prs.MapPost("/{id:int}/approve", (HttpContext c, string owner, string slug, int id) =>
            {
                if (!(FindPr(store, c, owner, slug, id) is PullRequest p)) return Error(404, "Pull request not found");
                lock (p) p.Approvals.Add(c.Caller().Name);
                return Results.Json(Participant(store, p, c.Caller().Name, c.Request));
            });
            prs.MapDelete("/{id:int}/approve", (HttpContext c, string owner, string slug, int id) =>
            {
                if (!(FindPr(store, c, owner, slug, id) is PullRequest p)) return Error(404, "Pull request not found");
                lock (p) p.Approvals.Remove(c.Caller().Name);
                return Results.NoContent();
            });

            var v1 = app.MapGroup("/1.0").Authenticated(store, refuse);
            v1.MapGet("/user/follows", (HttpContext c) => Results.Json(c.Caller().Follows
                .Select(f => f.Split('/')).Select(f => store.FindRepo(f[0], f[1])).Where(r => r != null && store.CanRead(c.Caller(), r))
                .Select(r => new { owner = r.Owner, name = r.Name, slug = r.Slug, scm = r.Scm, is_private = r.IsPrivate, description = r.Description, resource_uri = $"/1.0/repositories/{r.FullName}" })));
            v1.MapGet("/user/privileges", (HttpContext c) => Results.Json(new
            {
                teams = store.Locked(() => store.Groups.Where(g => g.Members.Any(m => Store.Same(m, c.Caller().Name))).ToDictionary(g => g.Key, g => "collaborator"))
            }));
            v1.MapGet("/users/{user}/privileges", (string user) =>
            {
                var name = OwnerName(store, user);
                return name == null ? Error(404, $"{user} not found") : Results.Json(store.ReposOf(name).ToDictionary(r => r.FullName, r => "admin"));
            });
        }

        private static string OwnerName(Store store, string owner) => store.FindUser(owner)?.Name ?? store.FindGroup(owner)?.Key;

        private static Repo Find(Store store, HttpContext c, string owner, string slug)
        {
            var name = OwnerName(store, owner);
            var r = name == null ? null : store.FindRepo(name, slug);
            return r != null && store.CanRead(c.Caller(), r) ? r : null;
        }

        private static PullRequest FindPr(Store store, HttpContext c, string owner, string slug, int id) => Find(store, c, owner, slug)?.PullRequests.FirstOrDefault(p => p.Id == id);

        /// <summary>The paged envelope {pagelen, size, page, values, next}; next repeats the query with the following page.</summary>
        private static IResult Page<T>(HttpRequest req, List<T> all, Func<T, object> map)
        {
            var page = Math.Max(1, Server.Query(req, "page", 1));
            // Any pagelen from 1 upward is accepted, where Bitbucket puts an upper limit on it,
            // and the envelope built below never carries a previous link as Bitbucket's pages do.
            var len = Math.Max(1, Server.Query(req, "pagelen", 10));
            string next = null;
            if (page * len < all.Count)
            {
                var query = req.Query.ToDictionary(q => q.Key, q => (string)q.Value);
                query["page"] = (page + 1).ToString();
                next = Server.BaseUrl(req) + req.Path + QueryString.Create(query);
            }
            return Results.Json(new { pagelen = len, size = all.Count, page, values = all.Skip((page - 1) * len).Take(len).Select(map).ToArray(), next });
        }

        private static object Account(Store store, string name, HttpRequest req)
        {
            var u = store.FindUser(name);
            var b = Server.BaseUrl(req);
            return new
            {
                type = "user", username = name, display_name = u?.DisplayName ?? name, uuid = "{" + (u?.Uuid ?? store.FindGroup(name)?.Uuid ?? Guid.Empty) + "}",
                links = new { self = new { href = $"{b}/2.0/users/{name}" }, html = new { href = $"{b}/{name}/" }, avatar = new { href = $"{b}/avatars/{name}" } }
            };
        }

        private static IResult Profile(User u, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            return Results.Json(new
            {
                type = "user", username = u.Name, display_name = u.DisplayName, uuid = "{" + u.Uuid + "}", account_id = u.Id.ToString(), created_on = DateTime.UtcNow,
                links = new { self = new { href = $"{b}/2.0/users/{u.Name}" }, html = new { href = $"{b}/{u.Name}/" }, avatar = new { href = $"{b}/avatars/{u.Name}" } }
            });
        }

        private static object Repo(Store store, Repo r, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            return new
            {
                type = "repository", uuid = "{" + r.Uuid + "}", name = r.Name, slug = r.Slug, full_name = r.FullName, scm = r.Scm, description = r.Description,
                is_private = r.IsPrivate, language = r.Language, created_on = r.Created, updated_on = r.Created, size = 0, has_wiki = false, has_issues = false, fork_policy = "allow_forks",
                owner = Account(store, r.Owner, req),
                links = new
                {
                    self = new { href = $"{b}/2.0/repositories/{r.FullName}" }, html = new { href = $"{b}/{r.FullName}" }, avatar = new { href = $"{b}/avatars/{r.FullName}" },
                    pullrequests = new { href = $"{b}/2.0/repositories/{r.FullName}/pullrequests" },
                    clone = new[] { new { name = "https", href = $"{b}/{r.FullName}.git" }, new { name = "ssh", href = $"git@{req.Host.Host}:{r.FullName}.git" } }
                }
            };
        }

        private static object Participant(Store store, PullRequest p, string name, HttpRequest req) => new
        {
            type = "participant", user = Account(store, name, req), role = Store.Same(name, p.Author) ? "PARTICIPANT" : "REVIEWER", approved = p.Approvals.Contains(name), participated_on = DateTime.UtcNow
        };

        private static object PullRequest(Store store, Repo r, PullRequest p, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            return new
            {
                type = "pullrequest", id = p.Id, title = p.Title, description = "", state = p.State, author = Account(store, p.Author, req),
                participants = p.Approvals.Select(a => Participant(store, p, a, req)).ToArray(), reviewers = new object[0],
                comment_count = p.Comments.Count, task_count = 0, created_on = p.Created, updated_on = p.Created, close_source_branch = false,
                source = new { branch = new { name = p.Source }, repository = new { full_name = r.FullName } },
                destination = new { branch = new { name = p.Destination }, repository = new { full_name = r.FullName } },
                links = new { self = new { href = $"{b}/2.0/repositories/{r.FullName}/pullrequests/{p.Id}" }, html = new { href = $"{b}/{r.FullName}/pull-requests/{p.Id}" } }
            };
        }

        private static object Comment(Store store, Comment m, HttpRequest req) => new
        {
            type = "pullrequest_comment", id = m.Id, content = new { raw = m.Text }, user = Account(store, m.Author, req), created_on = m.Created, updated_on = m.Created, deleted = false,
            parent = m.ParentId == 0 ? null : new { id = m.ParentId }, inline = m.Path == null ? null : new { path = m.Path }
        };
    }
}
