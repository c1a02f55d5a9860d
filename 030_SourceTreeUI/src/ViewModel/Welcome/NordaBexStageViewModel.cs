/*
 * Drives an onboarding stage where the user either keeps an existing default identity account or
 * signs in to one of the allowed SCM hosts. Choosing a host in the UI starts the login command
 * automatically. The login picks OAuth when the host offers it, or basic auth when a domain URL is
 * needed, and prompts for the secret. It then fetches the user's details, fills Email and
 * IdentityAccount, stores default name and email settings, and registers the hosted account.
 * Setting IdentityAccount flips HasAccount, which disables further logins and enables the Next
 * button. Finish and Skip both record the EULA version and add the identity account if none of
 * that type exists yet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Identity.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Configuration;
using SourceTree.Licence;
using SourceTree.Model;
using SourceTree.Host.Nordabex;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Security;
using SourceTree.UI.View.Welcome;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace SourceTree.UI.ViewModel.Welcome
{
    [Export(typeof(IStage))]
    [TypeConverter(typeof(ViewModelToViewConverter<NordaBexStageViewModel, NordaBexStagePanel>))]
    public class NordaBexStageViewModel : AbstractStage
    {
        /// <summary>
        /// Used only when the configured base URL does not parse; the constructor otherwise
        /// rebuilds it from that base.
        /// </summary>
        private readonly string _bitbucketSignupUrl = "https://bitbucket.org/account/signup/";
        private bool _agreedToLatestEula = false;
        /// <summary>
        /// Host ids that AvailableHosts keeps; any other identity host is hidden from the chooser.
        /// </summary>
        private HashSet<string> _validHostAllowlist = new HashSet<string>{ "bitbucket", "bitbucket_server" };
        private IHostUiOption _selectedHost;
        private ObservableAsPropertyHelper<bool> _hasAccount;
        private IIdentityAccount _identityAccount;

        private string _domainURL;
        private string _username;
        private string email;
        private string _loginError;

        private ObservableAsPropertyHelper<bool> _isWaitingForLogin;
        private ObservableAsPropertyHelper<bool> _isCheckingLogin;
        private ObservableAsPropertyHelper<bool> _nextButtonEnabled;
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NordaBexStageViewModel));

        [ImportingConstructor]
        public NordaBexStageViewModel(INotificationsManager notificationsManager,
            IConfigurationManager configurationManager,
            IAccountManager accountManager,
            IAuthenticationUIManager authenticationUIManager,
            [Import("graphical")] IHostUiManager hostUiManager,
            [Import("windowscredentialmanager")] ISecretManager secretManager,
            ILicenceManager licenceManager

        ) : base(notificationsManager, configurationManager)
        {
            Require.ArgumentNotNull(() => accountManager);
            Require.ArgumentNotNull(() => hostUiManager);
            Require.ArgumentNotNull(() => authenticationUIManager);
            Require.ArgumentNotNull(() => secretManager);
            Require.ArgumentNotNull(() => licenceManager);

            LicenceManager = licenceManager;
            AccountManager = accountManager;
            HostUiManager = hostUiManager;
            AuthenticationUIManager = authenticationUIManager;
            SecretManager = secretManager;

            // True only when the stored EULA version equals the licence manager's current one; the
            // literal is just the fallback when the setting is absent. Activated relies on this
            // flag before reusing a saved account.
            _agreedToLatestEula = ConfigurationManager.GetSettingValue("AgreedToEULAVersion", 20151231).Equals(LicenceManager.EulaVersion);

            var hostBaseUrl = ConfigurationManager.GetSettingValue("BitbucketHostBaseUrl", "https://bitbucket.org");

            if (Uri.TryCreate(hostBaseUrl, UriKind.Absolute, out var bitbucketBaseUri))
            {
                _bitbucketSignupUrl = new Uri(bitbucketBaseUri, "account/signup/").AbsoluteUri;
            }

            // the only way to have an account is for it to be an identity account
            _hasAccount = this
                .WhenAnyValue(vm => vm.IdentityAccount)
                .Select(account => (account != null))
                .ToProperty(this, vm => vm.HasAccount);

#pragma warning disable s1066
            // True while no account is set, which gates whether a new login may start.
            var isUsingPresharedAccount = this.WhenAnyValue(vm => vm.HasAccount)
                .Select(hasAccount => !hasAccount);
#pragma warning restore s1066

            // Clearing SelectedHost also makes NeedsDomainURL recompute. Execution can run only
            // while a host is selected. Because the login command uses TakeUntil on this command,
            // running it also ends an in-flight login.
            CancelLogin = ReactiveCommand.Create(() =>
            {
                SelectedHost = null;
            }, this.WhenAny(vm => vm.SelectedHost, p => p != null), RxApp.MainThreadScheduler);

            // StartAsync passes a token that is cancelled when the subscription is disposed, so
            // TakeUntil(CancelLogin) turns a cancel into an OperationCanceledException inside
            // LoginToAuthProvider. The command is enabled only while there is no account and a
            // cancel is not in progress.
            LoginToAccountCommand = ReactiveCommand.CreateFromObservable(() =>
                Observable.StartAsync((CancellationToken ct) => LoginToAuthProvider(ct))
                    .TakeUntil(CancelLogin), 
                isUsingPresharedAccount.CombineLatest(
                    CancelLogin.IsExecuting,
                    (p1, p2) => p1 && !p2),
                RxApp.MainThreadScheduler);

            // Errors that escape LoginToAuthProvider's own catches still reach the UI through
            // LoginError.
            LoginToAccountCommand.ThrownExceptions.Subscribe(ex => LoginError = ex.Message);

            OpenCreateBitbucketUrl = ReactiveCommand.Create(() =>
            {
                WindowsOSHelper.OpenWebBrowser(_bitbucketSignupUrl, notificationsManager);
            });

            // the next button has a different starting off point if we have an account already or if we're logging in new accounts
            _nextButtonEnabled = this.WhenAnyValue(vm => vm.HasAccount)
                .ToProperty(this, vm => vm.NextButtonEnabled);

            // IsWaitingForLogin is true if either signal is true. For example, a host without
            // OAuth makes NeedsDomainURL true, so the stage keeps waiting after the first attempt
            // ends for lack of a domain URL.
            var waitingForLoginSignals = new[] {
                LoginToAccountCommand.IsExecuting,
                this.WhenAnyValue(vm => vm.NeedsDomainURL)
            };

            // Starts as false without waiting for a subscriber, so the property has a value before
            // the first signal arrives.
            _isWaitingForLogin = waitingForLoginSignals
                .CombineLatest(obs => obs.Any(x => x))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsWaitingForLogin, false, false);

            _isCheckingLogin = LoginToAccountCommand.IsExecuting
                .ToProperty(this, vm => vm.IsCheckingLogin);

            // Selecting any non-null host invokes the login. Re-selecting the same host raises
            // nothing, so a retry needs the host cleared first, for example by CancelLogin.
            this.WhenAnyValue(vm => vm.SelectedHost)
                .Where(host => host != null)
                .Select(_ => Unit.Default)
                .InvokeCommand(this, vm => vm.LoginToAccountCommand);
        }

        public ILicenceManager LicenceManager { get; }
        public IAccountManager AccountManager { get; }
        public IHostUiManager HostUiManager { get; }
        public IAuthenticationUIManager AuthenticationUIManager { get; }
        public ISecretManager SecretManager { get; }

        public ReactiveCommand<Unit, Unit> LoginToAccountCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelLogin { get; }
        public ReactiveCommand<Unit, Unit> OpenCreateBitbucketUrl { get; }

        /// <summary>
        /// Re-queried on every read; the result is sorted by display name in descending order.
        /// </summary>
        public IEnumerable<IHostUiOption> AvailableHosts => HostUiManager.GetHostUIOptions<IIdentityHost>()
            .Where(host => this._validHostAllowlist.Contains(host.Id))
            .OrderByDescending(host => host.DisplayName);

        public IHostUiOption SelectedHost
        {
            get => _selectedHost;
            set
            {
                // NeedsDomainURL is computed from SelectedHost, so bindings must be told it may
                // have changed.
                this.RaiseAndSetIfChanged(ref _selectedHost, value, nameof(SelectedHost));
                this.RaisePropertyChanged(nameof(NeedsDomainURL));
            }
        }

        public bool HasAccount => this._hasAccount.Value;

        public IIdentityAccount IdentityAccount
        {
            get => _identityAccount;
            private set
            {
                // Raises NeedsDomainURL because it depends on HasAccount, which follows this
                // value.
                this.RaiseAndSetIfChanged(ref _identityAccount, value, nameof(IdentityAccount));
                this.RaisePropertyChanged(nameof(NeedsDomainURL));
            }
        }

        /// <summary>
        /// For example, with no account and a selected host that is not NordaBexHost and has only a
        /// basic scheme, this returns true. If any scheme named "oauth" in any letter case is
        /// offered, it returns false.
        /// </summary>
        public bool NeedsDomainURL
        {
            get
            {
                // if the user has an account already or selected a different type of platform
                // DomainURL doesn't matter
                if (SelectedHost != null && !HasAccount && !(SelectedHost.Host is NordaBexHost))
                {
                    var hostAuthOptions = AuthenticationUIManager.GetAuthenticationUiOptions(SelectedHost.Host);
                    return !hostAuthOptions.Any(
                        authOption =>
                            authOption.AuthenticationScheme.Name.Equals("oauth",
                                StringComparison.InvariantCultureIgnoreCase));
                }
                return false;
            }
        }

        public string DomainURL
        {
            get => this._domainURL;
            set => this.RaiseAndSetIfChanged(ref _domainURL, value, nameof(DomainURL));
        }

        public string Username
        {
            get => this._username;
            set => this.RaiseAndSetIfChanged(ref _username, value, nameof(Username));
        }

        public string Email
        {
            get => this.email;
            private set => this.RaiseAndSetIfChanged(ref email, value, nameof(Email));
        }

        public string LoginError
        {
            get => this._loginError;
            private set => this.RaiseAndSetIfChanged(ref _loginError, value, nameof(LoginError));
        }

        public bool IsWaitingForLogin => this._isWaitingForLogin.Value;
        public bool IsCheckingLogin => this._isCheckingLogin.Value;

        public override bool NextButtonEnabled => this._nextButtonEnabled.Value;
        public override int OrderIndex => 2000;
        public override string Title => Labels.OnboardingRegistrationStageHeader;
        public override bool CanSkip => true;

        /// <summary>
        /// A saved default identity account is reused only if the user already agreed to the
        /// current EULA; otherwise the user must sign in again. Setting IdentityAccount makes
        /// HasAccount true, which disables login and enables Next.
        /// </summary>
        public override Task Activated()
        {
            InProgress = true;

            if (AccountManager.GetDefaultIdentityAccount() is IIdentityAccount defaultAccount
                && _agreedToLatestEula)
            {
                Email = defaultAccount.Credentials.Username;
                IdentityAccount = defaultAccount;
            }

            return Task.CompletedTask;
        }

        public override void Skip()
        {
            // Skipping still runs Finish, so the EULA version is recorded and any signed-in
            // account is kept.
            base.Skip();
            Finish();
        }

        private async Task LoginToAuthProvider(CancellationToken ct)
        {
            var scmHost = SelectedHost.Host as IScmHost;
            var hostAuthOptions = AuthenticationUIManager.GetAuthenticationUiOptions(scmHost);
            // The same NeedsDomainURL test chooses both the auth option and the kind of
            // credentials, so the scheme and the credentials stay matched.
            var authUIOption = NeedsDomainURL
                ? hostAuthOptions.FirstOrDefault()
                : hostAuthOptions.FirstOrDefault(authOption =>
                    authOption.AuthenticationScheme.Name.Equals("oauth",
                        StringComparison.InvariantCultureIgnoreCase));

            IUserCredentials credentials = null;
            LoginError = "";

            // When a domain URL is needed but empty, credentials stay null. The method then
            // returns after only clearing LoginError, and no instance or account is created.
            if (NeedsDomainURL)
            {
                if (!string.IsNullOrEmpty(DomainURL))
                {
                    credentials = new BasicAuthCredentials(Username);
                }
            }
            else
            {
                // username not required for OAuth
                credentials = new OAuthTwoZeroCredentials(string.Empty);
            }

            if (credentials != null)
            {
                // The account built here is the one the secret prompt stores into and the catches
                // delete from.
                var scmInstance = scmHost.CreateScmInstance(DomainURL, Protocol.HTTPS);
                var account = new ScmAccount(scmInstance, credentials, true);
                try
                {
                    await LoginToAuthAccount(authUIOption, credentials, scmHost, scmInstance, account, ct);
                }
                catch(UriFormatException)
                {
                    LoginError = Messages.RemoteProjectLinkBaseURLInvalid;
                    authUIOption.RemoteHostAuthenticationManager.DeleteSecret(account);
                }
                catch (OperationCanceledException)
                {
                    SelectedHost = null;
                    DomainURL = "";
                    Username = "";
                    LoginError = "";
                }
                catch (Exception ex)
                {
                    LoginError = ex.Message;
                    authUIOption.RemoteHostAuthenticationManager.DeleteSecret(account);
                }
            }
        }

        private async Task LoginToAuthAccount(
            IAuthenticationUIOption authUIOption,
            IUserCredentials credentials,
            IScmHost scmHost,
            IScmHostInstance scmInstance,
            ScmAccount account,
            CancellationToken ct)
        {
            // kick off the browser to authenticate
            bool hostRequestedPasswordRefresh = await authUIOption.RemoteHostAuthenticationManager.PromptToRefreshSecretAsync(
                account, 
                scmInstance,
                ct).ConfigureAwait(true);

            // The details are fetched only when the prompt reports success. A false result skips
            // the fetch and falls through to the final cancellation check.
            if (hostRequestedPasswordRefresh && scmHost != null)
            {
                // we are good to go now for getting the account details
                var userDetails = await scmHost.GetCurrentUserDetails(account).ConfigureAwait(true);

                // Checked after the details call so that a cancel during that request does not
                // still set the account and settings.
                ct.ThrowIfCancellationRequested();

                if (userDetails.Success)
                {
                    var userDetailsResult = userDetails.Result;
                    // Falls back to the username when the host returns no email. For example, an
                    // empty Email and a Username "jdoe" give Email "jdoe".
                    Email = string.IsNullOrEmpty(userDetailsResult.Email) ? userDetailsResult.Username : userDetailsResult.Email;

                    // Setting this flips HasAccount, which enables Next and disables further
                    // logins.
                    IdentityAccount = new IdentityAccount(scmInstance, credentials, true);

                    if (string.IsNullOrWhiteSpace(IdentityAccount.Credentials.Email))
                    {
                        IdentityAccount.Credentials.Email = Email;
                    }

                    ConfigurationManager.SetSettingValue("DefaultFullName", userDetailsResult.DisplayName);
                    ConfigurationManager.SetSettingValue("DefaultEmail", Email);

                    // Compared with CompareTo, so an equal hosted account is not added twice.
                    if (AccountManager.HostedAccounts.Any(a => a.CompareTo(account) == 0))
                    {
                        Logger.LogInformation($"Account '{account}' already exists.");
                    }
                    else
                    {
                        AccountManager.AddHostedAccount(account);
                    }

                    // Brings the app back to the front after the external browser sign-in.
                    WindowsOSHelper.ActivateCurrentWindow();
                }
            }

            // Raises OperationCanceledException even when the prompt returned false, so a
            // cancelled login always reaches the reset branch.
            ct.ThrowIfCancellationRequested();
        }

        public override void Finish()
        {
            // Saved before any account work, so the agreement persists even if adding the account
            // fails.
            ConfigurationManager.SetSettingValue("AgreedToEULA", true);
            ConfigurationManager.SetSettingValue("AgreedToEULAVersion", LicenceManager.EulaVersion);
            ConfigurationManager.SaveSettings();


            if (IdentityAccount != null)
            {
                // Only one identity account is added. If any already exists, this one is only
                // logged and not added.
                if (AccountManager.HasAccountOfType<IIdentityAccount>())
                {
                    Logger.LogInformation($"Account '{IdentityAccount}' already exists.");
                }
                else
                {
                    AccountManager.AddHostedAccount(IdentityAccount);
                }
            }

            Complete(true);
        }
    }
}
