// Stand-in for the Bitbucket Server REST api 1.0 (the routes the program's clients call).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace HostServer
{
    public static class BitbucketServer
    {
        public const string Version = "7.21.0";
        private static readonly DateTime BuildDate = new DateTime(2022, 11, 15, 0, 0, 0, DateTimeKind.Utc);

        private static IResult Error(int status, string message) => Results.Json(new { errors = new[] { new { context = (string)null, message, exceptionName = (string)null } } }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            // The version, build number and build date are fixed here, whereas Bitbucket Server
            // reports those of its own installation.
            app.MapGet("/rest/api/1.0/application-properties", () => Results.Json(new { version = Version, buildNumber = "7021000", buildDate = Server.Millis(BuildDate).ToString(), displayName = "Bitbucket" }));
            var api = app.MapGroup("/rest/api/1.0").Authenticated(store, () => Error(401, "Authentication failed. Please check your credentials and try again."));
            api.MapGet("/users", (HttpContext c, string filter) =>
                Page(c.Request, store.Locked(() => store.Users.Where(u => string.IsNullOrEmpty(filter) || (u.Name + " " + u.DisplayName + " " + u.Email).Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList()), u => User(u, c.Request)));
            api.MapGet("/users/{slug}", (HttpContext c, string slug) => store.FindUser(slug) is User u ? Results.Json(User(u, c.Request)) : Error(404, $"User {slug} does not exist."));
            api.MapGet("/users/{slug}/repos", (HttpContext c, string slug) =>
                Page(c.Request, store.ReposOf("~" + slug).Where(r => store.CanRead(c.Caller(), r)).ToList(), r => Repo(store, r, c.Request)));
            api.MapPost("/users/{slug}/repos", async (HttpContext c, string slug) => await Create(store, c, "~" + slug));
            // Every group is listed whatever the caller may see, whereas Bitbucket Server lists
            // only the projects the caller has permission to view.
            api.MapGet("/projects", (HttpContext c) =>
                Page(c.Request, store.Locked(() => store.Groups.ToList()), g => Project(store, g.Key, c.Request)));
            api.MapGet("/projects/{key}/repos", (HttpContext c, string key) => ProjectKey(store, key) is string k
                ? Page(c.Request, store.ReposOf(k).Where(r => store.CanRead(c.Caller(), r)).ToList(), r => Repo(store, r, c.Request))
                : Error(404, $"Project {key} does not exist."));
            api.MapPost("/projects/{key}/repos", async (HttpContext c, string key) => ProjectKey(store, key) is string k ? await Create(store, c, k) : Error(404, $"Project {key} does not exist."));
            api.MapGet("/repos", (HttpContext c, string name, string projectname, string visibility) =>
            {
                var repos = store.Locked(() => store.Repos.ToList()).Where(r => r.Owner.StartsWith("~") || store.FindGroup(r.Owner) != null)
                    .Where(r => store.CanRead(c.Caller(), r)
                        && (string.IsNullOrEmpty(name) || r.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                        && (string.IsNullOrEmpty(projectname) || Store.Same(projectname, r.Owner) || Store.Same(projectname, ProjectName(store, r.Owner)))
                        && (string.IsNullOrEmpty(visibility) || Store.Same(visibility, r.IsPrivate ? "private" : "public"))).ToList();
                return Page(c.Request, repos, r => Repo(store, r, c.Request));
            });
        }

        private static string ProjectKey(Store store, string key) => key.StartsWith("~") ? (store.FindUser(key.Substring(1)) != null ? key : null) : store.FindGroup(key)?.Key;

        private static string ProjectName(Store store, string key) => key.StartsWith("~") ? store.FindUser(key.Substring(1))?.DisplayName : store.FindGroup(key)?.Name;

        private static async System.Threading.Tasks.Task<IResult> Create(Store store, HttpContext c, string owner)
        {
            if (!store.IsMember(c.Caller(), owner)) return Error(401, $"You are not permitted to create repositories in {owner}.");
            var body = await Server.Body(c.Request);
            var name = (string)body?["name"];
            if (string.IsNullOrWhiteSpace(name)) return Error(400, "The repository name is required.");
            var r = store.AddRepo(owner, name, !((bool?)body["public"] ?? false), (string)body["description"], (string)body["scmId"] ?? "git");
            return r == null ? Error(409, "This repository URL is already taken.") : Results.Json(Repo(store, r, c.Request), statusCode: 201);
        }

        /// <summary>The paged envelope {size, limit, start, isLastPage, nextPageStart, values}.</summary>
        private static IResult Page<T>(HttpRequest req, List<T> all, Func<T, object> map)
        {
            var start = Math.Max(0, Server.Query(req, "start", 0));
            var limit = Math.Max(1, Server.Query(req, "limit", 25));
            var values = all.Skip(start).Take(limit).Select(map).ToArray();
            var last = start + values.Length >= all.Count;
            return Results.Json(new { size = values.Length, limit, start, isLastPage = last, nextPageStart = last ? (int?)null : start + values.Length, values });
        }

        private static object User(User u, HttpRequest req) => new
        {
            name = u.Name, emailAddress = u.Email, id = u.Id, displayName = u.DisplayName, active = true, slug = Store.Slugify(u.Name), type = "NORMAL",
            links = new { self = new[] { new { href = $"{Server.BaseUrl(req)}/users/{Store.Slugify(u.Name)}" } } }
        };

        private static object Project(Store store, string key, HttpRequest req)
        {
            var personal = key.StartsWith("~");
            var g = personal ? null : store.FindGroup(key);
            // public is always false here, whereas Bitbucket Server reports whether the project
            // grants public access.
            return new
            {
                key, id = g?.Id ?? store.FindUser(key.Substring(1))?.Id ?? 0, name = ProjectName(store, key), description = g?.Description, @public = false,
                type = personal ? "PERSONAL" : "NORMAL", isPersonal = personal,
                links = new { self = new[] { new { href = personal ? $"{Server.BaseUrl(req)}/users/{key.Substring(1).ToLowerInvariant()}" : $"{Server.BaseUrl(req)}/projects/{key}" } } }
            };
        }

        private static object Repo(Store store, Repo r, HttpRequest req)
        {
            var b = Server.BaseUrl(req);
            var path = $"{r.Owner.ToLowerInvariant()}/{r.Slug}";
            return new
            {
                slug = r.Slug, id = r.Id, name = r.Name, description = r.Description, scmId = r.Scm, state = "AVAILABLE", statusMessage = "Available", forkable = true,
                project = Project(store, r.Owner, req), @public = !r.IsPrivate, cloneUrl = $"{b}/scm/{path}.git",
                links = new
                {
                    clone = new[] { new { href = $"{b}/scm/{path}.git", name = "http" }, new { href = $"ssh://git@{req.Host.Host}/{path}.git", name = "ssh" } },
                    self = new[] { new { href = $"{b}/projects/{r.Owner}/repos/{r.Slug}/browse" } }
                }
            };
        }
    }
}
