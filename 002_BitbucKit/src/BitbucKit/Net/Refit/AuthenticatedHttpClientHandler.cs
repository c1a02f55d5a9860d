/*
 * Adds a freshly fetched authorization header to each outgoing HTTP request before passing it to
 * the standard handler. The constructor stores an async delegate supplied by the caller. Each send
 * awaits that delegate. If it returns a scheme and token pair, that pair replaces any
 * Authorization header the request already had.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using slf4net;
using WeeGems.Require;

namespace BitbucKit.Net.Refit
{
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof (AuthenticatedHttpClientHandler));

        /// <summary>
        /// Called once per request and never cached here, so a token that changes between calls is
        /// picked up. A null result means the request is sent without touching its header.
        /// </summary>
        private readonly Func<Task<Tuple<string, string>>> getSchemeAndToken;

        public AuthenticatedHttpClientHandler(Func<Task<Tuple<string, string>>> getSchemeAndToken)
        {
            Require.ArgumentNotNull(() => getSchemeAndToken);

            this.getSchemeAndToken = getSchemeAndToken;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return GetResultAsync(request, cancellationToken);
        }

        private async Task<HttpResponseMessage> GetResultAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authentication = request.Headers.Authorization;

            var authInfo = await getSchemeAndToken().ConfigureAwait(false);

            // Only logged. The request keeps the header it arrived with.
            if (authentication != null && authInfo == null)
            {
                Logger.Debug("Request has Authentication Header, but no Scheme or Token provided");
            }

            if (authInfo != null)
                request.Headers.Authorization = new AuthenticationHeaderValue(authInfo.Item1, authInfo.Item2);

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
