/*
 * Adds an Authorization header to each outgoing HTTP request, using a scheme and token fetched
 * from a caller-supplied async delegate just before the request is sent. The delegate runs once
 * per request, so the token can change between calls. When the delegate yields null, the request
 * goes out with whatever header it already had.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;


namespace BitbucKitServer.Net.Refit
{
    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(AuthenticatedHttpClientHandler));
        /// <summary>
        /// Returns the scheme and token pair; for example, ("Bearer", "abc") becomes the header
        /// "Bearer abc". A null result means the request's own header is left untouched.
        /// </summary>
        private readonly Func<Task<Tuple<string, string>>> getSchemeAndToken;

        public AuthenticatedHttpClientHandler(Func<Task<Tuple<string, string>>> getSchemeAndToken)
        {
            Require.ArgumentNotNull(() => getSchemeAndToken);
            this.getSchemeAndToken = getSchemeAndToken;
        }
        
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Read before the delegate runs, so the handler can log when an existing header will
            // be kept because there is no replacement.
            AuthenticationHeaderValue authenticationHeader = request.Headers.Authorization;
            var schemeAndToken = await this.getSchemeAndToken().ConfigureAwait(false);
            if (authenticationHeader != null && schemeAndToken == null)
            {
                Logger.Debug("Request has Authentication Header, but no Scheme or Token provided");
            }
            if (schemeAndToken != null)
            {
                // Overwrites any header the request already carried, so the delegate's value takes
                // precedence.
                request.Headers.Authorization = new AuthenticationHeaderValue(schemeAndToken.Item1, schemeAndToken.Item2);
            }
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
