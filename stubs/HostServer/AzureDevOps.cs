// Stand-in for the Azure DevOps REST api of one organisation at the server's root: profile, projects (the store's groups)
// and Git repositories. A personal access token is accepted as the Basic password under any user name, as Azure DevOps does.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace HostServer
{
    public static class AzureDevOps
    {
        private static IResult Error(int status, string message) => Results.Json(new { message, typeKey = "VssServiceException" }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            var api = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
            {
                var user = TokenUser(store, ctx.HttpContext.Request.Headers.Authorization) ?? store.Authenticate(ctx.HttpContext.Request.Headers.Authorization);
                if (user == null) return Error(401, "TF400813: The user is not authorized to access this resource.");
                ctx.HttpContext.Items["user"] = user;
                return await next(ctx);
            });
            api.MapGet("/_apis/profile/profiles/me", (HttpContext c) =>
                Results.Json(new { id = c.Caller().Uuid, displayName = c.Caller().DisplayName, publicAlias = c.Caller().Uuid, emailAddress = c.Caller().Email }));
            api.MapGet("/_apis/projects", (HttpContext c) => List(Projects(store, c.Caller()).Select(g => Project(g, c.Request)).ToArray()));
            api.MapGet("/_apis/git/repositories", (HttpContext c) =>
                List(Projects(store, c.Caller()).SelectMany(g => store.ReposOf(g.Key).Select(r => Repo(g, r, c.Request))).ToArray()));
            api.MapPost("/{project}/_apis/git/repositories", async (HttpContext c, string project) =>
            {
                var g = Projects(store, c.Caller()).FirstOrDefault(p => Store.Same(p.Name, project) || Store.Same(p.Key, project) || Store.Same(p.Uuid.ToString(), project));
                if (g == null) return Error(404, $"TF200016: The following project does not exist: {project}. Verify that the name of the project is correct and that the project exists on the specified Azure DevOps Server.");
                var name = (string)(await Server.Body(c.Request))?["name"];
                if (string.IsNullOrWhiteSpace(name)) return Error(400, "TF401025: 'name' is required.");
                var r = store.ReposOf(g.Key).Any(x => Store.Same(x.Name, name)) ? null : store.AddRepo(g.Key, name, true);
                return r == null ? Error(409, $"TF400948: A Git repository with the name {name} already exists.") : Results.Json(Repo(g, r, c.Request), statusCode: 201);
            });
        }

        private static User TokenUser(Store store, string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            string pair;
            try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))); } catch (FormatException) { return null; }
            var token = pair.Substring(pair.IndexOf(':') + 1);
            return store.Locked(() => store.Users.FirstOrDefault(u => u.Token != null && u.Token == token));
        }

        private static Group[] Projects(Store store, User u) => store.Locked(() => store.Groups.Where(g => g.Members.Any(m => Store.Same(m, u.Name))).ToArray());

        private static IResult List(object[] values) => Results.Json(new { count = values.Length, value = values });

        /// <summary>
        /// The state is always wellFormed and the visibility always private here, whereas Azure
        /// DevOps reports each project's own state and visibility.
        /// </summary>
        private static object Project(Group g, HttpRequest req) => new
        {
            id = g.Uuid, name = g.Name, description = g.Description, url = $"{Server.BaseUrl(req)}/_apis/projects/{g.Uuid}", state = "wellFormed", visibility = "private"
        };

        private static object Repo(Group g, Repo r, HttpRequest req)
        {
            var web = $"{Server.BaseUrl(req)}/{Uri.EscapeDataString(g.Name)}/_git/{Uri.EscapeDataString(r.Name)}";
            // The size is always 0 here, whereas Azure DevOps reports the repository's actual
            // size.
            return new
            {
                id = r.Uuid, name = r.Name, url = $"{Server.BaseUrl(req)}/_apis/git/repositories/{r.Uuid}", project = Project(g, req), defaultBranch = "refs/heads/main", size = 0,
                remoteUrl = web, sshUrl = $"git@{req.Host.Host}:v3/{Uri.EscapeDataString(g.Name)}/{Uri.EscapeDataString(r.Name)}", webUrl = web
            };
        }
    }
}
