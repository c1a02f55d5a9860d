namespace SourceTree.Api.Account.OAuth.TwoZero
{
    using System.Collections.Generic;
    using Model;

    /// <summary>
    /// Where and as which client to run the OAuth 2.0 authorisation-code flow; AuthorizeUri and
    /// TokenUri are relative to BaseUri.
    /// </summary>
    public interface IOAuthTwoZeroOAuthConfiguration : ICredentialsServerConfiguration
    {
        string AuthorizeUri { get; }

        string TokenUri { get; }

        string ConsumerKey { get; }

        string ConsumerSecret { get; }

        IEnumerable<string> Scopes { get; }

        string CallbackUri { get; }
    }
}
