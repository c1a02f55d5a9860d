/*
 * Turns a Bitbucket Server account into a pair holding an authentication header prefix and a
 * token, for basic auth only. MEF exports it both under a contract name and by type, and it gets
 * the secret manager imported under the windowscredentialmanager contract through its constructor.
 * One GetCredentials overload reads the secret from that store, while the other takes the secret
 * from the caller. Both return a completed Task holding null, which means anonymous, when the
 * account or its credentials are missing or are not basic auth. Both throw
 * BasicAuthAuthenticationException when a basic-auth secret is missing or blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Api.Account;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;

namespace SourceTree.Host.Bitbucket.Server {
    /// <summary>
    /// Adapter for Bitbucket server user credentials.
    /// </summary>
    [Export("BitbucketServerCredentialsAdapter", typeof(ICredentialsAdapter<Tuple<string, string>>))]
    [Export(typeof(ICredentialsAdapter<Tuple<string, string>>))]
    public class BitbucketServerCredentialsAdapter : ICredentialsAdapter<Tuple<string, string>> {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="BitbucketServerCredentialsAdapter"/> class.
        /// </summary>
        /// <param name="secretManager"> Secret manager interface. </param>
        [ImportingConstructor]
        public BitbucketServerCredentialsAdapter(
            [Import("windowscredentialmanager", typeof(ISecretManager))]
            ISecretManager secretManager) {
            Require.ArgumentNotNull(() => secretManager);

            SecretManager = secretManager;
        }

        /// <inheritdoc />
        public Task<Tuple<string, string>> GetCredentials(IAccount account) {
            // This check and the next also guard the later dereferences of account.Credentials and
            // account.HostInstance.
            if (ReferenceEquals(account, null)) {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                // This returns a completed Task holding null, so callers can await it as they
                // await the others.
                return Task.FromResult<Tuple<string, string>>(null);
            }

            if (ReferenceEquals(account.Credentials, null)) {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return Task.FromResult<Tuple<string, string>>(null);
            }

            // The pattern match both tests the type and binds the typed variable, so only
            // BasicAuthCredentials reach the secret lookup.
            if (account.Credentials is BasicAuthCredentials basicAuthCredentials) {
                // The lookup uses the host instance's REST credentials category and a key derived
                // from the host's base URL and the username.
                SecureString hashedSecret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory,
                    basicAuthCredentials.GetSecretKey(account.HostInstance.BaseUrl, account.Credentials.Username));

                // A null result means nothing is stored under that key. The exception carries a
                // label, details naming the user and host domain, and advice text.
                if (ReferenceEquals(hashedSecret, null)) {
                    throw new BasicAuthAuthenticationException(
                        Labels.BasicAuthUnableToFindSecret,
                        string.Format(
                            Messages.BasicAuthUnableToFindSecretDetailsFormat,
                            basicAuthCredentials.Username,
                            account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }

                string hashedSecretString = hashedSecret.ToUnsecureString();

                // A stored secret that is empty or only whitespace is rejected in the same way as
                // a missing one.
                if (string.IsNullOrWhiteSpace(hashedSecretString)) {
                    throw new BasicAuthAuthenticationException(
                        Labels.BasicAuthUnableToFindSecret,
                        string.Format(
                            Messages.BasicAuthUnableToFindSecretDetailsFormat,
                            basicAuthCredentials.Username,
                            account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }

                // The username and the stored secret are passed to Tokenize, and its result
                // becomes the second item of the returned pair.
                string token = basicAuthCredentials.Username.Tokenize(hashedSecretString);

                // Item1 is the scheme's header value prefix and Item2 is the token, so a caller
                // can put them together into a header value.
                return Task.FromResult(
                    Tuple.Create(
                        basicAuthCredentials.AuthenticationScheme.HeaderValuePrefix,
                        token));
            }

            // Only basic-auth credentials are handled; any other credential type is logged and
            // treated as anonymous.
            Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());

            return Task.FromResult<Tuple<string, string>>(null);
        }

        /// <inheritdoc />
        public Task<Tuple<string, string>> GetCredentials(IAccount account, string secret) {
            // This overload has the same null checks and type dispatch as the one above, but it
            // never touches the secret manager.
            if (ReferenceEquals(account, null)) {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                return Task.FromResult<Tuple<string, string>>(null);
            }

            if (ReferenceEquals(account.Credentials, null)) {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return Task.FromResult<Tuple<string, string>>(null);
            }

            if (account.Credentials is BasicAuthCredentials basicAuthCredentials) {
                // A null, empty or whitespace-only secret from the caller raises the same
                // exception as a missing stored secret.
                if (string.IsNullOrWhiteSpace(secret)) {
                    throw new BasicAuthAuthenticationException(
                        Labels.BasicAuthUnableToFindSecret,
                        string.Format(
                            Messages.BasicAuthUnableToFindSecretDetailsFormat,
                            basicAuthCredentials.Username,
                            account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }

                string token = basicAuthCredentials.Username.Tokenize(secret);

                return Task.FromResult(
                    Tuple.Create(
                        basicAuthCredentials.AuthenticationScheme.HeaderValuePrefix,
                        token));
            }

            Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());

            return Task.FromResult<Tuple<string, string>>(null);
        }

        /// <inheritdoc />
        public ICredentialsServerConfiguration GetCredentialsServerConfiguration(
            IAuthenticationScheme authenticationScheme,
            IHostInstance hostInstance) {
            // A null scheme also fails this type test, so it is logged and null is returned.
            if (authenticationScheme is BasicAuthAuthenticationScheme) {
                return new BasicAuthServerConfiguration(hostInstance);
            }

            Logger.LogDebug("Unable to idenfity [{0}] returning null", authenticationScheme);

            return null;
        }

        /// <inheritdoc />
        public IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes => SupportedAuthorizationSchemesCollection;

        /// <summary>
        /// The value is set once in the constructor and is read only by the overload that looks up
        /// stored secrets.
        /// </summary>
        private ISecretManager SecretManager { get; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketServerCredentialsAdapter));

        /// <summary>
        /// This static list holds the single BasicAuthAuthenticationScheme and is shared by all
        /// instances through SupportedAuthorizationSchemes.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection = new List<IAuthenticationScheme> {
            new BasicAuthAuthenticationScheme()
        };
    }
}
