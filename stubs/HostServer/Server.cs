// Stand-in for the hosting services and analytics endpoints: one local HTTP server on 127.0.0.1 with a port
// of the system's choosing; each host's routes are in their own file.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HostServer
{
    public static class Server
    {
        private static readonly object Gate = new object();
        private static WebApplication app;

        public static Store Store { get; } = new Store();

        public static string Url { get; private set; }

        /// <summary>Starts the server once and returns its base URL, e.g. http://127.0.0.1:40123.</summary>
        public static string Start()
        {
            lock (Gate)
            {
                if (app != null) return Url;
                var builder = WebApplication.CreateSlimBuilder();
                builder.WebHost.UseUrls("http://127.0.0.1:0");
                builder.Logging.ClearProviders();
                builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
                var web = builder.Build();
                BitbucketCloud.Map(web, Store);
                BitbucketServer.Map(web, Store);
                GitHubEnterprise.Map(web, Store);
                OAuth.Map(web, Store);
                Analytics.Map(web, Store);
                EventGateway.Map(web, Store);
                GitLab.Map(web, Store);
                AzureDevOps.Map(web, Store);
                web.StartAsync().GetAwaiter().GetResult();
                Url = web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
                app = web;
                return Url;
            }
        }

        public static void Stop()
        {
            lock (Gate)
            {
                app?.StopAsync().GetAwaiter().GetResult();
                app = null;
                Url = null;
            }
        }

        /// <summary>Arguments name:password[:token] add users; prints the URL and serves until Ctrl+C.</summary>
        public static void Main(string[] args)
        {
            foreach (var a in args.Select(a => a.Split(':')))
            {
                Store.AddUser(a[0], a.ElementAtOrDefault(1), a.ElementAtOrDefault(2));
            }
            Console.WriteLine(Start());
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
            done.Wait();
            Stop();
        }

        internal static string BaseUrl(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        internal static async Task<JsonNode> Body(HttpRequest r)
        {
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            // Malformed JSON is read as an absent body, whereas the real services answer such a
            // request with 400.
            try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
            catch (System.Text.Json.JsonException) { return null; }
        }

        internal static int Query(HttpRequest r, string name, int fallback) => int.TryParse(r.Query[name], out var v) ? v : fallback;

        internal static long Millis(DateTime t) => new DateTimeOffset(t).ToUnixTimeMilliseconds();

        /// <summary>Rejects requests whose Authorization does not name a user of the store; the user goes in Items["user"].</summary>
        internal static RouteGroupBuilder Authenticated(this RouteGroupBuilder group, Store store, Func<IResult> refuse)
        {
            return group.AddEndpointFilter(async (ctx, next) =>
            {
                var user = store.Authenticate(ctx.HttpContext.Request.Headers.Authorization);
                if (user == null) return refuse();
                ctx.HttpContext.Items["user"] = user;
                return await next(ctx);
            });
        }

        internal static User Caller(this HttpContext c) => (User)c.Items["user"];
    }
}
