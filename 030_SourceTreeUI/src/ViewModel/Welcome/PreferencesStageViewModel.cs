/*
 * Onboarding stage that collects the author name and email. It prefills them from the account
 * manager's defaults, or failing that from the first available DVCS whose global user details hold
 * both. Next is enabled only while both fields are non-empty, and the indexer reports the same
 * rule as validation messages. Finishing writes the details to every available DVCS handler and to
 * the application settings, saves them, creates an identity account when none exists, and then
 * marks the stage complete.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity.Model;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using SourceTree.UI.View.Welcome;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace SourceTree.UI.ViewModel.Welcome
{
    /// <summary>
    /// Exported under IStage for MEF composition; the type converter pairs this view model with its
    /// PreferencesStagePanel view.
    /// </summary>
    [Export(typeof(IStage))]
    [TypeConverter(typeof(ViewModelToViewConverter<PreferencesStageViewModel,
        PreferencesStagePanel>))]
    public class PreferencesStageViewModel : AbstractStage, IDataErrorInfo
    {
        #region - Fields -

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(PreferencesStageViewModel));

        private string _authorEmail;
        private string _authorName;

        private ObservableAsPropertyHelper<bool> _nextButtonEnabled;

        #endregion

        #region - Constructors -

        [ImportingConstructor]
        public PreferencesStageViewModel(
            INotificationsManager notificationsManager,
            IConfigurationManager configurationManager,
            IAccountManager accountManger,
            IDvcsManager dvcsManager)
            : base(notificationsManager, configurationManager)
        {
            AccountManager = accountManger ?? throw new ArgumentNullException(nameof(accountManger));
            DvcsManager = dvcsManager ?? throw new ArgumentNullException(nameof(dvcsManager));
            LinkCommand = ReactiveCommand
                .Create<Uri>(
                    uri =>
                    {
                        if (uri != null)
                        {
                            if (uri.Scheme == "file")
                            {
                                WindowsOSHelper.OpenWebBrowser(uri.AbsoluteUri.Substring("file:///".Length),
                                    NotificationsManager);
                            }
                            else
                            {
                                WindowsOSHelper.OpenWebBrowser(uri.AbsoluteUri, NotificationsManager);
                            }
                        }
                    });

            // Recomputes on every change of either field; for example, a name with an empty email
            // yields false.
            _nextButtonEnabled = this
                .WhenAnyValue(
                    vm => vm.AuthorName,
                    vm => vm.AuthorEmail,
                    (name, email) =>
                        !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(email))
                .ToProperty(
                    this,
                    vm => vm.NextButtonEnabled);
        }

        #endregion

        #region - Service Imports -

        public IAccountManager AccountManager { get; }

        public IDvcsManager DvcsManager { get; }

        #endregion

        public string AuthorEmail
        {
            get => _authorEmail;
            set => this.RaiseAndSetIfChanged(ref _authorEmail, value);
        }

        public string AuthorName
        {
            get => _authorName;
            set => this.RaiseAndSetIfChanged(ref _authorName, value);
        }

        public override bool NextButtonEnabled => _nextButtonEnabled.Value;

        public ReactiveCommand<Uri, Unit> LinkCommand { get; }

        /// <summary>
        /// Index 6000 places this stage after any stage with a lower index when the wizard sorts
        /// its stages.
        /// </summary>
        public override int OrderIndex => 6000;

        public override string Title => Labels.OnboardingPreferencesStageTitle;

        /// <summary>
        /// Null means there is no object-level error; field errors come from the indexer.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// Complete(true) runs last, so if either earlier step throws, it is never reached and the
        /// stage stays uncompleted.
        /// </summary>
        public override void Finish()
        {
            ConfigureVcs();
            CreateBasicAccountIfNeeded();

            Complete(true);
        }

        public override Task Activated()
        {
            InProgress = true;

            // Whatever the account manager returns replaces both fields, even when the values are
            // empty.
            AccountManager.GetDefaultUserInformation(out var existingAuthorName, out var existingAuthorEmail);
            AuthorName = existingAuthorName;
            AuthorEmail = existingAuthorEmail;

            // The DVCS scan runs only when both values are empty. A single existing value prevents
            // it and leaves the other field empty.
            if ((string.IsNullOrEmpty(_authorName) && string.IsNullOrEmpty(_authorEmail)))
            {
                foreach (var dvcs in DvcsManager.Dvcses)
                {
                    if (!dvcs.IsAvailable)
                    {
                        continue;
                    }

                    var handler = dvcs.GetHandler();
                    if (handler == null)
                    {
                        continue;
                    }

                    if (!handler.GetGlobalUserDetails(out var author, out var authorEmail))
                    {
                        continue;
                    }

                    // Details with only a name or only an email are passed over, and the scan
                    // continues with the next DVCS.
                    if (!string.IsNullOrEmpty(author) && !string.IsNullOrEmpty(authorEmail))
                    {
                        AuthorName = author;
                        AuthorEmail = authorEmail;

                        break;
                    }
                }
            }

            // All the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        private void ConfigureVcs()
        {
            foreach (var dvcs in DvcsManager.Dvcses)
            {
                if (!dvcs.IsAvailable)
                {
                    continue;
                }

                var handler = dvcs.GetHandler();
                if (handler == null)
                {
                    Logger.LogError("Handler unavailable for DVCS [{0}]", dvcs.Name);
                    continue;
                }

                // Every available DVCS that has a handler receives the same name and email.
                handler.SetGlobalUserDetails(_authorName, _authorEmail);
            }

            // All four settings are persisted by one SaveSettings call after the handlers have
            // been updated.
            ConfigurationManager.SetSettingValue("DefaultFullName", _authorName);
            ConfigurationManager.SetSettingValue("DefaultEmail", _authorEmail);
            ConfigurationManager.SetSettingValue("AllowModifyConfigFiles", true);
            ConfigurationManager.SetSettingValue("AllowBareRepositories", true);
            ConfigurationManager.SaveSettings(); ;
        }

        private void CreateBasicAccountIfNeeded()
        {
            // Returns early when a default identity account exists, so repeating Finish does not
            // add a second account.
            if (AccountManager.GetDefaultIdentityAccount() != null) return;

            // The account's credentials are keyed by the entered email, and the entered name
            // becomes the display name.
            var identityHost = new SimpleHostInstance("", "", "identity");
            var credentials = new BasicAuthCredentials(_authorEmail);
            var account = new IdentityAccount(
                identityHost,
                credentials,
                false);
            account.Credentials.Email = _authorEmail;
            account.Credentials.DisplayName = _authorName;
            AccountManager.AddHostedAccount(account);
        }

        /// <summary>
        /// Returns a message for an empty name or email and an empty string otherwise, which WPF's
        /// IDataErrorInfo validation treats as no error.
        /// </summary>
        public string this[string columnName] =>
            columnName switch
            {
                nameof(AuthorName) => string.IsNullOrEmpty(AuthorName)
                    ? Messages.WizardEmptyAuthorName
                    : string.Empty,
                nameof(AuthorEmail) => string.IsNullOrEmpty(AuthorEmail)
                    ? Messages.WizardEmptyEmailName
                    : string.Empty,
                _ => string.Empty,
            };
    }
}
