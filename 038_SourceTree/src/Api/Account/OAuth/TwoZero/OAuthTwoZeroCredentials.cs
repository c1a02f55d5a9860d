/*
 * OAuth 2.0 credentials, each holding its own bearer scheme instance.
 */
namespace SourceTree.Api.Account.OAuth.TwoZero
{
    using Model;

    public class OAuthTwoZeroCredentials : AbstractUserCredentials
    {
        public OAuthTwoZeroCredentials(string username)
            : base(username, new OAuthTwoZeroBearerAuthenticationScheme())
        {
        }

        /// <summary>
        /// Copies only Username, so DisplayName, Email, avatar and Id start empty.
        /// </summary>
        public override object Clone()
        {
            return new OAuthTwoZeroCredentials(Username);
        }
    }
}
