namespace SourceTree.Model
{
    using System;
    using Web;

    /// <summary>
    /// Base for the credentials of one user under one authentication scheme.
    /// </summary>
    public abstract class AbstractUserCredentials : IUserCredentials
    {
        protected AbstractUserCredentials(string username, IAuthenticationScheme authenticationScheme)
        {
            this.Username = username;
            this.AuthenticationScheme = authenticationScheme;
        }

        public string Username { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string EmailHash { get; set; }

        public string AvatarURL { get; set; }

        public IAuthenticationScheme AuthenticationScheme { get; }

        /// <summary>
        /// The host's own id for the user, once the host has reported it.
        /// </summary>
        public string Id { get; set; }

        public abstract object Clone();

        /// <summary>
        /// scheme://[username@]host[:port], the port only where baseUri writes it; a baseUri that
        /// does not parse is the key itself.
        /// </summary>
        public virtual string GetSecretKey(string baseUri, string username)
        {
            if (!Uri.TryCreate(baseUri, UriKind.Absolute, out var uri))
            {
                return baseUri;
            }

            var port = baseUri.Contains(":" + uri.Port) ? ":" + uri.Port : string.Empty;
            var user = !string.IsNullOrWhiteSpace(username) ? username + "@" : string.Empty;
            return uri.Scheme + "://" + user + uri.Host + port;
        }
    }
}
