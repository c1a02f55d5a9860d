// Stand-in for the analytics event gateway: GET /healthcheck, POST /analytics/event and /analytics/events.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HostServer
{
    public static class EventGateway
    {
        private static readonly string[] Required = { "name", "server", "product", "user", "serverTime" };

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/healthcheck", () => Results.Json(new { status = "OK" }));
            app.MapPost("/analytics/event", async (HttpContext c) =>
            {
                var e = await Server.Body(c.Request) as JsonObject;
                if (!Accept(store, e)) return Results.Json(new { responseMessage = "Rejected event: " + string.Join(", ", Required) + " are required" }, statusCode: 400);
                return Results.Json(new { responseMessage = "Processed 1 event" });
            });
            app.MapPost("/analytics/events", async (HttpContext c) =>
            {
                var body = await Server.Body(c.Request);
                var events = body as JsonArray ?? body?["events"] as JsonArray;
                if (events == null) return Results.Json(new { responseMessage = "Expected an array of events or {\"events\": [...]}" }, statusCode: 400);
                var processed = events.Count(e => Accept(store, e as JsonObject));
                return Results.Json(new { processed, skipped = events.Count - processed, responseMessage = $"Processed {processed} events" });
            });
        }

        private static bool Accept(Store store, JsonObject e)
        {
            if (e == null || Required.Any(k => e[k] == null || e[k].ToString().Length == 0)) return false;
            lock (store.Received) store.Received.Add(e.ToJsonString());
            return true;
        }
    }
}
