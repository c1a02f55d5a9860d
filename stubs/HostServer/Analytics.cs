// Stand-in for the analytics import service (POST /api/v1/import) the analytics client posts batches to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HostServer
{
    public static class Analytics
    {
        private static readonly string[] Types = { "SegmentEvent", "identify", "page", "screen", "track" };

        /// <summary>Anonymous ids whose next import is answered 503, as when the service is down.</summary>
        public static readonly HashSet<string> RefuseOnce = new HashSet<string>();

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/api/v1/import", async (HttpContext c) =>
            {
                var body = await Server.Body(c.Request);
                bool refused;
                lock (RefuseOnce) refused = (body?["batch"] as JsonArray)?.Any(e => RefuseOnce.Remove((string)e?["anonymousId"] ?? "")) == true;
                if (refused)
                {
                    return Results.Json(new { success = false, validationErrors = new Dictionary<string, string>(), timestamp = Server.Millis(DateTime.UtcNow), status = 503, error = "Service Unavailable", message = "Try again later" }, statusCode: 503);
                }
                var errors = Validate(body);
                if (errors.Count > 0)
                {
                    return Results.Json(new
                    {
                        success = false, validationErrors = errors, timestamp = Server.Millis(DateTime.UtcNow), status = 400, error = "Bad Request",
                        message = "Validation failed", path = c.Request.Path.Value
                    }, statusCode: 400);
                }
                lock (store.Received) store.Received.Add(body.ToJsonString());
                return Results.Json(new { success = true, timestamp = Server.Millis(DateTime.UtcNow) });
            });
        }

        /// <summary>A batch needs events, each with messageId, a known type, anonymousId or userId, a name for screen, and a name or event for track.</summary>
        private static Dictionary<string, string> Validate(JsonNode body)
        {
            var errors = new Dictionary<string, string>();
            var events = body?["batch"] as JsonArray;
            if (events == null || events.Count == 0)
            {
                errors["batch"] = "must not be empty";
                return errors;
            }
            for (var i = 0; i < events.Count; i++)
            {
                var e = events[i];
                var type = (string)e?["type"];
                if (string.IsNullOrEmpty((string)e?["messageId"])) errors[$"batch[{i}].messageId"] = "must not be empty";
                if (!Types.Contains(type)) errors[$"batch[{i}].type"] = "must be one of " + string.Join(", ", Types);
                if (string.IsNullOrEmpty((string)e?["anonymousId"]) && string.IsNullOrEmpty((string)e?["userId"])) errors[$"batch[{i}].userId"] = "anonymousId or userId is required";
                if ((type == "screen" || (type == "track" && string.IsNullOrWhiteSpace((string)e?["event"]))) && string.IsNullOrWhiteSpace((string)e?["name"])) errors[$"batch[{i}].name"] = "must not be empty";
            }
            return errors;
        }
    }
}
