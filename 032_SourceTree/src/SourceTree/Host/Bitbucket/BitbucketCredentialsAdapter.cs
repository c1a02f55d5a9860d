/*
 * Turns a Bitbucket account's stored credentials into a pair of authorization header prefix and
 * token, for basic auth, OAuth 2.0 and API-token accounts, or returns null for anonymous access.
 * Secrets come from the injected secret manager under the host's REST credentials category. Basic
 * and API-token secrets are combined with the username by Tokenize, while OAuth access tokens are
 * used as they are. For OAuth, GetCredentials checks a separately stored expiry timestamp and
 * refreshes through the remote authentication manager under a process-wide semaphore. It then
 * records a new expiry and copies the token to a passwd file for Mercurial, while a failed refresh
 * deletes the refresh token so the next call reports a missing secret. The two-argument overload
 * skips the store entirely and works from a secret given by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Configuration;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;
using Sourcetree.Api.Account.APIToken;

namespace SourceTree.Host.Bitbucket
{
    /// <summary>
    /// Exported to MEF twice, once without a name and once under the contract name
    /// "BitbucketCredentialsAdapter", so importers can ask for either contract.
    /// </summary>
    [Export(typeof(ICredentialsAdapter<Tuple<String, String>>))]
    [Export("BitbucketCredentialsAdapter", typeof(ICredentialsAdapter<Tuple<String, String>>))]
    public class BitbucketCredentialsAdapter : ICredentialsAdapter<Tuple<String, String>>
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketCredentialsAdapter));
        /// <summary>
        /// Static with initial and maximum count 1, so it acts as an await-able mutex: only one
        /// refresh runs at a time across every instance and every account in the process.
        /// </summary>
        private static readonly SemaphoreSlim RefreshLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Last OAuth access token copied to the passwd file, shared by all instances and all
        /// accounts; any current token that differs from it triggers another sync, so alternating
        /// between two OAuth accounts resyncs on each switch.
        /// </summary>
        private static string _lastSyncedToken = null;
        /// <summary>
        /// One static list shared by all instances and handed out unchanged by
        /// SupportedAuthorizationSchemes; GetCredentialsServerConfiguration recognises each of
        /// these three types.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection =
            new List<IAuthenticationScheme>
                {
                    new OAuthTwoZeroBearerAuthenticationScheme(),
                    new BasicAuthAuthenticationScheme(true),
                    new APITokenAuthenticationScheme(),
                };

        /// <summary>
        /// MEF constructor: the secret manager is imported under "windowscredentialmanager" and the
        /// authentication manager under "oauth2.0"; each argument is rejected when null before it
        /// is stored.
        /// </summary>
        [ImportingConstructor]
        public BitbucketCredentialsAdapter(
            [Import("windowscredentialmanager")] ISecretManager secretManager,
            IConfigurationManager configurationManager,
            [Import("oauth2.0")] IRemoteHostAuthenticationManager remoteHostAuthenticationManager)
        {
            Require.ArgumentNotNull(() => secretManager);
            SecretManager = secretManager;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => remoteHostAuthenticationManager);
            RemoteHostAuthenticationManager = remoteHostAuthenticationManager;
        }

        /// <summary>
        /// Returns null, meaning anonymous, for a null account, null credentials or an unrecognised
        /// credentials type; otherwise it returns (HeaderValuePrefix, token) or throws the
        /// authentication exception that matches the credentials type.
        /// </summary>
        public async Task<Tuple<String, String>> GetCredentials(IAccount account)
        {
            if (account == null)
            {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                return null;
            }

            if (account.Credentials == null)
            {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return null;
            }

            if (account.Credentials is BasicAuthCredentials basicAuth)
            {
                // Basic-auth secrets are keyed by username plus the host's base URL, whereas OAuth
                // tokens further down are keyed by account id.
                var basicAuthSecret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey(basicAuth.Username, account.HostInstance.BaseUrl));

                if (basicAuthSecret == null)
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                        string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basicAuth.Username, account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }

                var secret = basicAuthSecret.ToUnsecureString();

                // An entry that exists but holds only blank text is rejected with the same
                // exception as a missing entry.
                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                        string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basicAuth.Username, account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }
                // Tokenize combines username and secret into the header value; the prefix placed
                // before it comes from the credentials' authentication scheme.
                var token = EncodingExtensions.Tokenize(basicAuth.Username, secret);
                return new Tuple<String, String>(basicAuth.AuthenticationScheme.HeaderValuePrefix, token);
            }

            if (account.Credentials is OAuthTwoZeroCredentials oauth)
            {
                // The OAuth access token is stored under the account id itself in the REST
                // credentials category.
                var secret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory, account.Id).ToUnsecureString();

                // If token exists but is known-expired (by our timestamp tracking),
                // treat it as null so we skip to the refresh path instead of using a dead token.
                if (!string.IsNullOrWhiteSpace(secret) && IsTokenExpired(account))
                {
                    Logger.LogDebug("[EXPIRY] Access token exists but is expired. Treating as null to force refresh.");
                    secret = null;
                }

                // If cached token differs from what's in passwd file, re-sync.
                if (!string.IsNullOrWhiteSpace(secret) && _lastSyncedToken != secret)
                {
                    Logger.LogDebug("[SYNC] Token changed or first call — syncing to passwd file.");
                    // SyncTokenToPasswdFile catches and logs its own exceptions, so this step
                    // never aborts the call, and the cached token is updated afterwards either
                    // way.
                    SyncTokenToPasswdFile(account);
                    _lastSyncedToken = secret;
                }

                // Fast path: a present, unexpired token is returned without touching the
                // semaphore, the refresh token or the remote manager.
                if (!string.IsNullOrWhiteSpace(secret))
                {
                    return new Tuple<String, String>(oauth.AuthenticationScheme.HeaderValuePrefix, secret);
                }

                // No valid access token — attempt refresh.
                // Look up refresh secret BEFORE entering the lock (quick operation, no race).
                var refreshSecret = GetRefreshSecret(account);
                // No refresh token means only re-authentication can help, so the exception carries
                // a remedial command whose action prompts the user.
                if (string.IsNullOrWhiteSpace(refreshSecret))
                {
                    throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                        string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain),
                        Messages.OAuthUnableToFindSecretAdvice, GetOAuthRemedialCommand(account));
                }

                // Wait behind the lock, then re-check inside the lock.
                // The thread that won may have saved a fresh token already.
                await RefreshLock.WaitAsync();
                // The finally block releases the semaphore even when the refresh throws, so
                // callers waiting behind this one always get to proceed.
                try
                {
                    // Re-check: another thread may have refreshed while we waited.
                    secret = SecretManager.ReadSecretByCategory(
                        account.HostInstance.RestCredentialsCategory, account.Id).ToUnsecureString();

                    // Both presence and expiry are rechecked, because a caller that refreshed
                    // first also saved a new expiry timestamp, so its token passes this test.
                    if (!string.IsNullOrWhiteSpace(secret) && !IsTokenExpired(account))
                    {
                        Logger.LogDebug("[RACE] Token already refreshed by another thread. Reusing.");
                        // Fall through to sync and return below.
                    }
                    else
                    {
                        Logger.LogDebug("[RACE] No valid token after acquiring lock. This thread will refresh.");
                        try
                        {
                            // The task's result is not used; the new access token is read back
                            // from the secret store after the lock has been released.
                            await RemoteHostAuthenticationManager.RefreshSecretAsync(account, refreshSecret, CancellationToken.None);
                            // The expiry is computed from the current time plus the assumed
                            // lifetime, not from anything the server returned, and is saved only
                            // when the refresh did not throw.
                            SaveTokenExpiry(account);
                        }
                        catch (Exception ex)
                        {
                            // Refresh failed — the refresh token is dead.
                            // Delete it so subsequent calls fall through to OAuthUnableToFindSecret
                            // and prompt the user to re-authenticate instead of looping forever.
                            Logger.LogDebug("[RACE] Refresh failed. Deleting dead refresh token.");
                            DeleteRefreshSecret(account);
                            // The refresh failure is passed along as the inner exception, together
                            // with a remedial command that prompts for new credentials.
                            throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                                string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain),
                                Messages.OAuthUnableToFindSecretAdvice, GetOAuthRemedialCommand(account), ex);
                        }
                    }
                }
                finally
                {
                    RefreshLock.Release();
                }

                // After refresh: sync into passwd file before returning.
                SyncTokenToPasswdFile(account);

                // Read after the lock is gone, so this is either the token saved by another caller
                // or the one this call just refreshed.
                secret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory, account.Id).ToUnsecureString();

                // Caching the token here means the next fast-path call sees it as already synced
                // and skips another passwd write.
                if (!string.IsNullOrWhiteSpace(secret))
                {
                    _lastSyncedToken = secret;
                    return new Tuple<String, String>(oauth.AuthenticationScheme.HeaderValuePrefix, secret);
                }
                // Reached when no refresh was needed or the refresh reported success, yet the
                // store still holds no usable access token.
                throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                    string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain),
                    Messages.OAuthUnableToFindSecretAdvice, GetOAuthRemedialCommand(account));
            }

            // API-token accounts use the same key scheme and Tokenize encoding as basic auth, but
            // throw their own exception type with its own messages.
            if (account.Credentials is APITokenCredentials apiTokenAuth)
            {
                var apiTokenAuthSecret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey(apiTokenAuth.Username, account.HostInstance.BaseUrl));

                if (apiTokenAuthSecret == null)
                {
                    throw new APITokenAuthAuthenticationException(Labels.APITokenAuthUnableToFindSecret,
                        string.Format(Messages.APITokenAuthUnableToFindSecretDetailsFormat, apiTokenAuth.Username, account.HostInstance.Domain),
                        Messages.APIAuthUnableToFindSecretAdvice);
                }

                var secret = apiTokenAuthSecret.ToUnsecureString();

                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new APITokenAuthAuthenticationException(Labels.APITokenAuthUnableToFindSecret,
                        string.Format(Messages.APITokenAuthUnableToFindSecretDetailsFormat, apiTokenAuth.Username, account.HostInstance.Domain),
                        Messages.APIAuthUnableToFindSecretAdvice);
                }
                var token = EncodingExtensions.Tokenize(apiTokenAuth.Username, secret);
                return new Tuple<String, String>(apiTokenAuth.AuthenticationScheme.HeaderValuePrefix, token);
            }

            // The fallback for credential types other than the three handled above: logged and
            // treated as anonymous rather than as an error.
            Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
            return null;
        }

        // ── Token expiry tracking ──────────────────────────────────────────────

        private const string TokenExpirySuffix = "_expiry";
        /// <summary>
        /// Subtracted from the stored expiry, so a token counts as expired from five minutes before
        /// that recorded time.
        /// </summary>
        private const int ExpiryBufferMinutes = 5; // Refresh 5 min before actual expiry
        /// <summary>
        /// Used by SaveTokenExpiry: a token refreshed at 10:00 is stored as expiring at 12:00, and
        /// with the buffer IsTokenExpired reports it expired from 11:55.
        /// </summary>
        private const int TokenLifetimeSeconds = 7200; // Assumed 2-hour token lifetime

        /// <summary>
        /// Any doubt counts as expired: a missing, blank or unparsable timestamp, or an exception
        /// while reading it, all return true and send GetCredentials to the refresh path.
        /// </summary>
        private bool IsTokenExpired(IAccount account)
        {
            try
            {
                // The expiry is kept as its own secret, keyed by the account id plus "_expiry", in
                // the same category as the access token.
                var expirySecret = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory,
                    account.Id + TokenExpirySuffix);

                var expiryStr = expirySecret?.ToUnsecureString();

                if (string.IsNullOrWhiteSpace(expiryStr))
                {
                    // No expiry tracked — treat as expired to force a refresh attempt
                    Logger.LogDebug("[EXPIRY] No expiry timestamp found. Assuming token is expired.");
                    return true;
                }

                // Parses the round-trip "O" text written by SaveTokenExpiry, offset included, so
                // the comparison below works on the absolute instant.
                if (DateTimeOffset.TryParse(expiryStr, out var expiry))
                {
                    var isExpiring = DateTimeOffset.UtcNow >= expiry.AddMinutes(-ExpiryBufferMinutes);
                    if (isExpiring)
                        Logger.LogDebug("[EXPIRY] Token expiring soon (expires at {0}, current: {1}, buffer: {2} min). Forcing refresh.",
                            expiry, DateTimeOffset.UtcNow, ExpiryBufferMinutes);
                    return isExpiring;
                }

                Logger.LogDebug("[EXPIRY] Cannot parse expiry timestamp '{0}'. Assuming expired.", expiryStr);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogDebug("[EXPIRY] Error checking token expiry: {0}. Assuming expired.", ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a refresh that already succeeded is not reported
        /// as a failure just because its timestamp could not be stored.
        /// </summary>
        private void SaveTokenExpiry(IAccount account)
        {
            try
            {
                var expiry = DateTimeOffset.UtcNow.AddSeconds(TokenLifetimeSeconds);
                // The round-trip format keeps full precision and the UTC offset, which
                // DateTimeOffset.TryParse in IsTokenExpired reads back.
                var expiryStr = expiry.ToString("O"); // ISO 8601 round-trip format
                SecretManager.SaveSecretByCategory(
                    account.HostInstance.RestCredentialsCategory,
                    account.Id + TokenExpirySuffix,
                    expiryStr.ToSecureString());
                Logger.LogDebug("[EXPIRY] Saved token expiry: {0}", expiryStr);
            }
            catch (Exception ex)
            {
                Logger.LogDebug("[EXPIRY] Failed to save token expiry: {0}", ex.Message);
            }
        }

        // ── Token sync ─────────────────────────────────────────────────────────

        /// <summary>
        /// Writes the current token from Windows Credential Manager into the
        /// passwd file so that Mercurial hgrc extensions (e.g. fix-sysafen-access-token)
        /// can read it without being aware of Windows Credential Manager.
        /// </summary>
        private void SyncTokenToPasswdFile(IAccount account)
        {
            try
            {
                // Both values are read with null propagation, so a missing host instance or
                // missing credentials ends in the early return below rather than an exception.
                var hostname = account.HostInstance?.Domain;
                var username = account.Credentials?.Username;

                if (string.IsNullOrEmpty(hostname) || string.IsNullOrEmpty(username))
                {
                    Logger.LogDebug("[SYNC] Cannot sync to passwd — hostname or username is null.");
                    return;
                }

                // The token is handed on in the form the secret manager returns it, not converted
                // to a plain string.
                var token = SecretManager.ReadSecretByCategory(
                    account.HostInstance.RestCredentialsCategory, account.Id);

                if (token == null)
                {
                    Logger.LogDebug("[SYNC] Cannot sync to passwd — token is null.");
                    return;
                }

                Shared.AuthenticationHelper.SavePasswordForHost(hostname, username, token);
                Logger.LogDebug("[SYNC] Synced token to passwd file for {0}@{1}", username, hostname);
            }
            catch (Exception ex)
            {
                Logger.LogDebug("[SYNC] Failed to sync token to passwd file: {0}", ex.Message);
            }
        }

        // ── Delete dead refresh token on refresh failure ───────────────────────

        /// <summary>
        /// Called when a refresh attempt fails. Deletes the dead refresh token from
        /// Windows Credential Manager so the next call falls through to
        /// OAuthUnableToFindSecretException and prompts the user instead of looping.
        /// </summary>
        private void DeleteRefreshSecret(IAccount account)
        {
            // The token is deleted under every secret key of the account and under the account id,
            // where GetRefreshSecret reads it.
            var keys = account.GetSecretKeys().ToList();
            foreach (var key in keys)
            {
                // Each entry from GetSecretKeys is a (category, key) pair; the refresh token's key
                // is that key with "/refresh_token" appended.
                SecretManager.DeleteSecretByCategory(key.Item1, key.Item2 + "/refresh_token");
            }
            // This exact category and key is the one GetRefreshSecret reads, so afterwards
            // GetCredentials throws OAuthUnableToFindSecret instead of refreshing again.
            SecretManager.DeleteSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id + "/refresh_token");
        }

        /// <summary>
        /// Returns null when no refresh token is stored; GetCredentials treats both null and blank
        /// text as a reason to ask the user to re-authenticate.
        /// </summary>
        private string GetRefreshSecret(IAccount account)
        {
            var refresh = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id + "/refresh_token");
            return refresh != null ? refresh.ToUnsecureString() : null;
        }

        /// <summary>
        /// Builds the (button label, action) pair attached to OAuth exceptions; the label is
        /// formatted with the description of the account's authentication scheme.
        /// </summary>
        private Tuple<string, Func<bool>> GetOAuthRemedialCommand(IAccount account)
        {
            var remedialCommand =
                new Tuple<string, Func<bool>>(
                    string.Format(Labels.RefreshAuthenticationSecretButtonLabelFormat, account.Credentials.AuthenticationScheme.Description),
                    () =>
                        {
                            // Task.Run moves the async prompt onto the thread pool and Result
                            // blocks the calling thread until it completes; the token passed in
                            // can never be cancelled.
                            var task = Task.Run(async () =>
                                    await RemoteHostAuthenticationManager.PromptToRefreshSecretAsync(account,
                                        new CancellationToken()));
                            return task.Result;
                        }

                    );
            return remedialCommand;
        }

        /// <summary>
        /// This overload uses the given secret as is: no secret-store read, no expiry check, no
        /// refresh and no passwd sync. The anonymous cases give a completed Task with a null result.
        /// </summary>
        public Task<Tuple<String, String>> GetCredentials(IAccount account, string secret)
        {
            if (account == null)
            {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                return Task.FromResult<Tuple<String, String>>(null);
            }

            if (account.Credentials == null)
            {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return Task.FromResult<Tuple<String, String>>(null);
            }

            if (account.Credentials is BasicAuthCredentials basicAuth)
            {
                // Unlike the store-reading overload, a missing secret and a blank one are rejected
                // by this single check.
                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret,
                        string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basicAuth.Username, account.HostInstance.Domain),
                        Messages.BasicAuthUnableToFindSecretAdvice);
                }
                var token = EncodingExtensions.Tokenize(basicAuth.Username, secret);
                return Task.FromResult(new Tuple<String, String>(basicAuth.AuthenticationScheme.HeaderValuePrefix, token));
            }

            if (account.Credentials is OAuthTwoZeroCredentials oauth)
            {
                if (string.IsNullOrWhiteSpace(secret))
                {
                    // Unlike the OAuth exceptions in the store-reading overload, no remedial
                    // command is attached here.
                    throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret,
                        string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain),
                        Messages.OAuthUnableToFindSecretAdvice);
                }
                // The OAuth secret becomes the header token unchanged, without Tokenize and
                // without any expiry check.
                return Task.FromResult(new Tuple<String, String>(oauth.AuthenticationScheme.HeaderValuePrefix, secret));
            }

            if (account.Credentials is APITokenCredentials apiTokenAuth)
            {
                if (string.IsNullOrWhiteSpace(secret))
                {
                    throw new APITokenAuthAuthenticationException(Labels.APITokenAuthUnableToFindSecret,
                        string.Format(Messages.APITokenAuthUnableToFindSecretDetailsFormat, apiTokenAuth.Username, account.HostInstance.Domain),
                        Messages.APIAuthUnableToFindSecretAdvice);
                }
                var token = EncodingExtensions.Tokenize(apiTokenAuth.Username, secret);
                return Task.FromResult(new Tuple<String, String>(apiTokenAuth.AuthenticationScheme.HeaderValuePrefix, token));
            }

            Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
            return Task.FromResult<Tuple<String, String>>(null);
        }

        /// <summary>
        /// Maps the scheme's type to its server configuration; API-token accounts reuse the
        /// basic-auth configuration, and OAuth additionally needs the configuration manager for its
        /// settings.
        /// </summary>
        public ICredentialsServerConfiguration GetCredentialsServerConfiguration(
            IAuthenticationScheme authenticationScheme, IHostInstance hostInstance)
        {
            if (authenticationScheme is OAuthTwoZeroBearerAuthenticationScheme)
            {
                return new BitbucketOAuthConfiguration(hostInstance, ConfigurationManager);
            }

            if (authenticationScheme is BasicAuthAuthenticationScheme)
            {
                return new BasicAuthServerConfiguration(hostInstance);
            }

            if (authenticationScheme is APITokenAuthenticationScheme)
            {
                return new BasicAuthServerConfiguration(hostInstance);
            }

            // Any other scheme is logged and null is returned, so callers must be ready to handle
            // a missing configuration.
            Logger.LogDebug("Unable to identify [{0}] returning null", authenticationScheme);
            return null;
        }

        public IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes
        {
            // Returns the same static list on every call and on every instance.
            get { return SupportedAuthorizationSchemesCollection; }
        }

        private ISecretManager SecretManager { get; }

        private IConfigurationManager ConfigurationManager { get; }

        private IRemoteHostAuthenticationManager RemoteHostAuthenticationManager { get; }
    }
}
