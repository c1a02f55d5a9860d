/*
 * Holds API-token credentials and derives the key that their secret is stored under from a base
 * URI and a username. Cloning copies only the username.
 */
using SourceTree.Logging;
using SourceTree.Model;
using Microsoft.Extensions.Logging;
using System;

namespace Sourcetree.Api.Account.APIToken
{
    public class APITokenCredentials : AbstractUserCredentials
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(APITokenCredentials));

        public APITokenCredentials(string username)
            : base(username, new APITokenAuthenticationScheme())
        {
        }

        public override object Clone()
        {
            return new APITokenCredentials(Username);
        }

        public override string GetSecretKey(string baseUri, string username)
        {
            Uri uri;
            Uri.TryCreate(baseUri, UriKind.Absolute, out uri);
            if (uri == null)
            {
                Logger.LogDebug("Unable to parse Uri [{0}]", baseUri);
                return baseUri;
            }
            string port = baseUri.Contains(":" + uri.Port.ToString()) ? ":" + uri.Port.ToString() : string.Empty;
            string host = uri.Host + port;

            string user = !string.IsNullOrWhiteSpace(username)
                ? username + "@"
                : string.Empty;
            return uri.Scheme + "://" + user + host;
        }
    }
}
