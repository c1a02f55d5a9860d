/*
 * Attaches an Authorization header to each outgoing request by awaiting a caller-supplied callback
 * that yields a scheme and a token, then sends the request through the normal HttpClientHandler
 * pipeline.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GasKit
{
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private readonly Func<Task<Tuple<string, string>>> getSchemeAndToken;

        public AuthenticatedHttpClientHandler(Func<Task<Tuple<string, string>>> getSchemeAndToken)
        {
            this.getSchemeAndToken = getSchemeAndToken ?? throw new ArgumentNullException(nameof(getSchemeAndToken));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var schemeAndToken = await getSchemeAndToken().ConfigureAwait(false);
            // If the callback returns null the request goes out unchanged; otherwise Item1 becomes
            // the scheme and Item2 the parameter, replacing any header already set.
            if (schemeAndToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(schemeAndToken.Item1, schemeAndToken.Item2);
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
