/*
 * Turns a Bitbucket Server account into the two parts of an HTTP authorization header: the
 * scheme's prefix and the credential value. It handles basic-auth and OAuth 2.0 credentials. The
 * stored-secret path reads secrets from the injected secret manager under the host's REST
 * credentials category. When no OAuth access token is stored, it uses the stored refresh token
 * through the authentication manager and then reads the store again. A failed refresh deletes the
 * account's refresh tokens. The overload that takes a secret skips the store entirely. The class
 * also maps each supported scheme to a server configuration object and publishes the list of
 * supported schemes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using System.Security;
using SourceTree.Authentication;
using SourceTree.Configuration;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Shared;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host;
using SourceTree.Web;
using slf4net;

namespace SourceTree.Host.Bitbucket.Server
{
    /// <summary>
    /// Exported both under the contract type and under the name "BitbucketCredentialsAdapter", so
    /// an importer can ask for it either generically or by that name.
    /// </summary>
    [Export(typeof (ICredentialsAdapter<Tuple<string, string>>))]
    [Export("BitbucketCredentialsAdapter", typeof (ICredentialsAdapter<Tuple<string, string>>))]
    public class BitbucketCredentialsAdapter : ICredentialsAdapter<Tuple<string, string>>
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof (BitbucketCredentialsAdapter));

        /// <summary>
        /// The secret manager and authentication manager are imported by contract name, which
        /// selects particular implementations. Each dependency passes through
        /// Require.ArgumentNotNull before it is stored.
        /// </summary>
        [ImportingConstructor]
        public BitbucketCredentialsAdapter([Import("windowscredentialmanager", typeof (ISecretManager))] ISecretManager secretManager,
                                           IConfigurationManager configurationManager,
                                           [Import("oauth2.0", typeof(IRemoteHostAuthenticationManager))] IRemoteHostAuthenticationManager remoteHostAuthenticationManager)
        {
            Require.ArgumentNotNull<ISecretManager>(() => secretManager, (string)null);
            SecretManager = secretManager;

            Require.ArgumentNotNull<IConfigurationManager>(() => configurationManager, (string)null);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull<IRemoteHostAuthenticationManager>(() => remoteHostAuthenticationManager, (string)null);
            RemoteHostAuthenticationManager = remoteHostAuthenticationManager;
        }

        private ISecretManager SecretManager { get; }

        private IConfigurationManager ConfigurationManager { get; }

        private IRemoteHostAuthenticationManager RemoteHostAuthenticationManager { get; }

        /// <summary>
        /// Result Item1 is the scheme's header prefix and Item2 the credential value. A null result
        /// means the request goes out anonymously; this happens for a null account, null
        /// credentials or an unsupported credential type.
        /// </summary>
        public async Task<Tuple<string, string>> GetCredentials(IAccount account)
        {
            if (account == null)
            {
                Logger.Debug("Account is null. Defaulting to anonymous.");
                return null;
            }

            if (account.Credentials == null)
            {
                Logger.Debug("Account.Credentials is null. Defaulting to anonymous.");
                return null;
            }

            var basicAuthCredentials = account.Credentials as BasicAuthCredentials;
            if (basicAuthCredentials != null)
            {
                // The basic-auth secret is keyed from the username and the host's base URL, not
                // from the account id. An account whose username or base URL changes therefore
                // looks up a different entry.
                var secured = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory,
                    GitCredentialManagerHelper.GenerateCredentialsKey(basicAuthCredentials.Username,
                                                                       account.HostInstance.BaseUrl));

                // A missing entry and, below, a blank one raise the same exception, so the user
                // sees one message for both cases.
                if (secured == null)
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                                                                string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat,
                                                                           basicAuthCredentials.Username,
                                                                           account.HostInstance.Domain),
                                                                Messages.BasicAuthUnableToFindSecretAdvice);
                }

                var unsecured = AuthenticationHelper.SecureStringToString(secured);

                if(string.IsNullOrWhiteSpace(unsecured))
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                                                               string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat,
                                                                             basicAuthCredentials.Username,
                                                                             account.HostInstance.Domain),
                                                               Messages.BasicAuthUnableToFindSecretAdvice);
                }

                // The header value is built from the username and the plain password by
                // EncodingExtensions.Tokenize.
                var tokenized = EncodingExtensions.Tokenize(basicAuthCredentials.Username,
                                                            unsecured);

                return new Tuple<string, string>(basicAuthCredentials.AuthenticationScheme.HeaderValuePrefix,
                                                 tokenized);
            }

            var oauth = account.Credentials as OAuthTwoZeroCredentials;
            if (oauth != null)
            {
                // The OAuth access token is stored under the bare account id in the same category
                // as basic-auth secrets.
                var unsecured = AuthenticationHelper.SecureStringToString(SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory,
                                                                                                              account.Id));

                if (!string.IsNullOrWhiteSpace(unsecured))
                {
                    return new Tuple<string, string>(oauth.AuthenticationScheme.HeaderValuePrefix, unsecured);
                }

                // The refresh token lives under "{account.Id}/refresh_token". If it is absent or
                // blank, nothing can be refreshed, so the user gets a remedial command that
                // prompts for a fresh sign-in.
                var refreshToken = GetRefreshSecret(account, oauth);
                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                                                           string.Format(Messages.OAuthUnableToFindSecretDetailsFormat,
                                                                         oauth.Username,
                                                                         account.HostInstance.Domain),
                                                           Messages.OAuthUnableToFindSecretAdvice,
                                                           GetOAuthRemedialCommand(account));
                }

                // No secret found, but we have a refresh token, so let's try and get a new one
                try
                {
                    // The refresh result is not used. The code reads the store again below, so a
                    // refresh only produces credentials if it leaves a non-blank secret under the
                    // account id.
                    await RemoteHostAuthenticationManager.RefreshSecretAsync(account, refreshToken, new System.Threading.CancellationToken());
                }
                catch(Exception e)
                {
                    // Removing the refresh tokens means the next call finds none and fails fast at
                    // the earlier check with the remedial prompt, instead of retrying a refresh
                    // token that just failed.
                    DeleteRefreshSecret(account);

                    throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                                                           string.Format(Messages.OAuthUnableToFindSecretDetailsFormat,
                                                                         oauth.Username,
                                                                         account.HostInstance.Domain),
                                                           Messages.OAuthUnableToFindSecretAdvice,
                                                           GetOAuthRemedialCommand(account),
                                                           e);
                }

                unsecured = AuthenticationHelper.SecureStringToString(SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory,
                                                                                                         account.Id));
                if (!string.IsNullOrWhiteSpace(unsecured))
                {
                    return new Tuple<string, string>(oauth.AuthenticationScheme.HeaderValuePrefix, unsecured);
                }

                // Reached when the refresh completed but no usable access token was stored
                // afterwards.
                throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                                                       string.Format(Messages.OAuthUnableToFindSecretDetailsFormat,
                                                                     oauth.Username,
                                                                     account.HostInstance.Domain),
                                                       Messages.OAuthUnableToFindSecretAdvice,
                                                       GetOAuthRemedialCommand(account));
            }
            // Any credential type other than the two handled above falls through to anonymous
            // access.
            Logger.Debug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
            return null;
        }

        /// <summary>
        /// GetSecretKeys yields (category, key) pairs, and the refresh token under every pair is
        /// deleted. This covers more than the REST category read in GetRefreshSecret. ToList takes
        /// a snapshot before any deletion.
        /// </summary>
        private void DeleteRefreshSecret(IAccount account)
        {
            foreach (var key in account.GetSecretKeys().ToList())
            {
                SecretManager.DeleteSecretByCategory(key.Item1, $"{key.Item2}/refresh_token");
            }
        }

        /// <summary>
        /// Returns null rather than converting when the store has no entry. The caller treats null
        /// and blank the same.
        /// </summary>
        private string GetRefreshSecret(IAccount account, OAuthTwoZeroCredentials oauth)
        {
            var refreshSecret = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory,
                                         $"{account.Id}/refresh_token");

            if (refreshSecret == null)
            {
                return null;
            }

            return AuthenticationHelper.SecureStringToString(refreshSecret);
        }

        /// <summary>
        /// The label is formatted with the scheme's description. The Func runs the interactive
        /// re-authentication prompt on the thread pool and blocks on Result. This lets a
        /// synchronous caller wait without the awaited work needing the caller's context. Any
        /// failure surfaces as an AggregateException from Result.
        /// </summary>
        private Tuple<string, Func<bool>> GetOAuthRemedialCommand(IAccount account)
        {
            return new Tuple<string, Func<bool>>(string.Format(Labels.RefreshAuthenticationSecretButtonLabelFormat, account.Credentials.AuthenticationScheme.Description), () =>
            {
                return Task.Run(async () =>
                {
                    return await RemoteHostAuthenticationManager.PromptToRefreshSecretAsync(account, new System.Threading.CancellationToken());
                }).Result;
            });
        }

        /// <summary>
        /// Builds the same header parts from a secret supplied by the caller. It never touches the
        /// secret store and never attempts a refresh.
        /// </summary>
        public Task<Tuple<string, string>> GetCredentials(IAccount account, string secret)
        {
            if (account == null)
            {
                Logger.Debug("Account is null. Defaulting to anonymous.");
                return null;
            }

            if (account.Credentials == null)
            {
                Logger.Debug("Account.Credentials is null. Defaulting to anonymous.");
                return null;
            }

            var basicAuthCredentials = account.Credentials as BasicAuthCredentials;
            if (basicAuthCredentials != null)
            {
                // A blank supplied password is rejected with the same exception the stored path
                // uses.
                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                                                               string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat,
                                                                             basicAuthCredentials.Username,
                                                                             account.HostInstance.Domain),
                                                               Messages.BasicAuthUnableToFindSecretAdvice);
                }

                var tokenized = EncodingExtensions.Tokenize(basicAuthCredentials.Username,
                                                            secret);

                return Task.FromResult(new Tuple<string, string>(basicAuthCredentials.AuthenticationScheme.HeaderValuePrefix,
                                                                 tokenized));
            }

            var oauth = account.Credentials as OAuthTwoZeroCredentials;
            if (oauth != null)
            {
                // The supplied OAuth secret is used as-is as the token value. Unlike the stored
                // path, this exception carries no remedial command.
                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                                                           string.Format(Messages.OAuthUnableToFindSecretDetailsFormat,
                                                                         oauth.Username,
                                                                         account.HostInstance.Domain),
                                                           Messages.OAuthUnableToFindSecretAdvice);
                }

                return Task.FromResult(new Tuple<string, string>(oauth.AuthenticationScheme.HeaderValuePrefix,
                                                                 secret));
            }

            Logger.Debug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
            return null;
        }

        /// <summary>
        /// Picks the server configuration by the scheme's runtime type. A null or unrecognised
        /// scheme fails both type checks and yields null.
        /// </summary>
        public ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme, IHostInstance hostInstance)
        {
            if (authenticationScheme is OAuthTwoZeroBearerAuthenticationScheme)
            {
                // The OAuth configuration also receives the configuration manager. The basic-auth
                // one needs only the host instance.
                return new BitbucketOAuthConfiguration(hostInstance, ConfigurationManager);
            }

            if (authenticationScheme is BasicAuthAuthenticationScheme)
            {
                return new BasicAuthServerConfiguration(hostInstance);
            }

            Logger.Debug("Unable to idenfity [{0}] returning null", authenticationScheme);
            return null;
        }

        /// <summary>
        /// Built once and shared by every instance. The property below hands out this same list,
        /// with OAuth listed before basic auth.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection =
            new List<IAuthenticationScheme>
            {
                new OAuthTwoZeroBearerAuthenticationScheme(),
                new BasicAuthAuthenticationScheme()
            };

        public IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes
        {
            get { return SupportedAuthorizationSchemesCollection; }
        }
    }
}
