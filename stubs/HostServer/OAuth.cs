// Stand-in for Bitbucket Cloud's OAuth 2.0 token endpoint: the refresh grant, which renews a user's
// access token (the browser sign-in that issues the first one is not served).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace HostServer
{
    public static class OAuth
    {
        private static IResult Error(int status, string error) => Results.Json(new { error, error_description = error }, statusCode: status);

        public static void Map(WebApplication app, Store store)
        {
            app.MapPost("/site/oauth2/access_token", async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                // The client is only checked for being present and is never validated, unlike
                // Bitbucket, which verifies the client's credentials.
                if (string.IsNullOrEmpty(form["client_id"]) && string.IsNullOrEmpty(c.Request.Headers.Authorization)) return Error(401, "invalid_client");
                if (form["grant_type"] != "refresh_token") return Error(400, "unsupported_grant_type");
                var refresh = (string)form["refresh_token"];
                var user = store.Locked(() => store.Users.FirstOrDefault(u => u.RefreshToken != null && u.RefreshToken == refresh));
                if (user == null) return Error(400, "invalid_grant");
                user.Token = Guid.NewGuid().ToString("N");
                user.TokenUses = int.MaxValue;
                return Results.Json(new { access_token = user.Token, token_type = "bearer", expires_in = 7200, refresh_token = user.RefreshToken, scopes = "" });
            });
        }
    }
}
