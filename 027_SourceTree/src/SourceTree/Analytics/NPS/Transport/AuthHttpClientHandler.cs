/*
 * Replaces the Authorization value of each outgoing request that already has one with a token
 * built from that request's path and body, keeping the existing scheme.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SourceTree.Analytics.NPS.Transport {
    class AuthHttpClientHandler : HttpClientHandler {
        private readonly Func<string, string, Task<string>> getToken;

        public AuthHttpClientHandler(Func<string, string, Task<string>> getToken) {
            this.getToken = getToken;

            // Sets the allowed TLS versions process-wide through ServicePointManager, not only for
            // this handler.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; ;
        }

        /// <summary>
        /// Requests without an Authorization header, or with no token function, pass through
        /// unchanged. Otherwise the body is read as a string before sending, and the token function
        /// receives the URI's absolute path (no host or query) and that body, so the hash inside
        /// the token covers what is sent.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            // See if the request has an authorize header
            var auth = request.Headers.Authorization;

            if (auth != null && getToken != null) {

                var urlPath = request.RequestUri.AbsolutePath;
                var requestBody = "";
                if (request.Content != null)
                    requestBody = await request.Content.ReadAsStringAsync();

                var token = await getToken(urlPath, requestBody).ConfigureAwait(false);

                request.Headers.Authorization = new AuthenticationHeaderValue(auth.Scheme, token);
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
