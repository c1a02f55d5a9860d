/*
 * Lets the user pick a hosted repository and an empty destination folder during the welcome
 * wizard. Activation fetches the repositories of the default SCM account on a background task, and
 * each batch is filtered against the current list and appended on the dispatcher thread. Choosing
 * a repository fills in a default destination from its clone URL. Every change to either value
 * re-runs Validate, which drives NextButtonEnabled and ValidationError. Finish stores the
 * selection and destination as temporary configuration values that the clone stage reads on
 * activation, while Skip completes without storing them.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading.Tasks;
using WeeGems;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repo;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.ViewModel.Hosted;
using SourceTree.ViewModel.Utils;
using SourceTree.Web;
using SourceTree.Utils.Command;

namespace SourceTree.UI.ViewModel.Welcome
{
    /// <summary>
    /// Exported through MEF as an IStage. Its OrderIndex of 6000 is lower than the clone stage's
    /// 7000.
    /// </summary>
    [Export(typeof(IStage))]
    [TypeConverter(typeof(ViewModelToViewConverter<SelectRepositoryStageViewModel, SourceTree.UI.View.Welcome.SelectRepositoryStagePanel>))]
    public class SelectRepositoryStageViewModel
        : AbstractStage
    {
        static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(SelectRepositoryStageViewModel));
        private IAccount _accountBeingUsed;

        private bool _cancelHostedQueries;
        private string _destination;

        private bool _hostQueryInProgress;
        /// <summary>
        /// Bound list, created empty in the constructor. RepositoriesListCallback appends to it.
        /// </summary>
        private SmartCollection<HostedRepo> _repositories;
        private HostedRepo selectedRepository;
        private string _validationError = "";

        #region Constructors

        [ImportingConstructor]
        public SelectRepositoryStageViewModel(
            INotificationsManager notificationsManager,
            IConfigurationManager configurationManager,
            IAnalyticsDataManager analyticsDataManager,
            IInteractionsManager interactionsManager,
            IHostManager hostManager,
            IWebManager webManager,
            Scheduler.IDispatcher dispatcher,
            IAccountManager accountManager
        )
            : base(notificationsManager, configurationManager, analyticsDataManager)
        {
            if (null == interactionsManager)
                throw new ArgumentNullException("interactionsManager");

            InteractionsManager = interactionsManager;

            if (null == hostManager)
                throw new ArgumentNullException("hostManager");

            HostManager = hostManager;

            if (null == webManager)
                throw new ArgumentNullException("webManager");

            WebManager = webManager;

            if (null == dispatcher)
                throw new ArgumentNullException("dispatcher");

            Dispatcher = dispatcher;

            if (null == accountManager)
                throw new ArgumentNullException("accountManager");

            AccountManager = accountManager;

            _repositories = new SmartCollection<HostedRepo>();
            RegisterCommands();
        }

        #endregion

        #region Public Properties

        public override int OrderIndex { get { return 6000; } }
        public override string Title
        {
            get { return Labels.OnboardingSelectRepositoryStageTitle; }
        }

        public override bool CanSkip
        {
            get { return true; }
        }

        public IAccountManager AccountManager { get; }

        public IHostManager HostManager { get; }

        public IWebManager WebManager { get; }

        public Scheduler.IDispatcher Dispatcher { get; }

        public IInteractionsManager InteractionsManager { get; }

        public string Destination
        {
            get { return _destination; }
            set
            {
                // Every assignment, whether from a repository selection or from browsing,
                // re-validates and refreshes Next.
                SetProperty(ref _destination, value);
                EnableNext();
            }
        }

        public SmartCollection<HostedRepo> Repositories
        {
            get { return _repositories; }
            set { SetProperty(ref _repositories, value); }
        }

        public HostedRepo SelectedRepository
        {
            get { return selectedRepository; }
            set
            {
                SetProperty(ref selectedRepository, value);
                // A null selection keeps the current destination. A new selection replaces it with
                // the default derived from its clone URL, overwriting any path chosen earlier.
                if (null != selectedRepository)
                {
                    Destination = RepoHelper.GetDefaultCloneDestination(selectedRepository.GetCloneUrl());
                }
                EnableNext();
            }
        }

        public bool CancelHostedQueries
        {
            get { return _cancelHostedQueries; }
            set { SetProperty(ref _cancelHostedQueries, value); }
        }

        #endregion

        #region IStage implementation
        private HostingHandler HostingHandler { get; set; }
        public IAccount AccountBeingUsed
        {
            get { return _accountBeingUsed; }
            set { SetProperty(ref _accountBeingUsed, value); }
        }

        public bool HostQueryInProgress
        {
            get { return _hostQueryInProgress; }
            set { SetProperty(ref _hostQueryInProgress, value); }
        }

        public string ValidationError
        {
            get { return _validationError; }
            private set { SetProperty(ref _validationError, value); }
        }

        public override void Skip()
        {
            // Records the skip and completes without storing a selection or destination.
            AnalyticsDataManager.AddInteraction("clone_stage_skipped", "Source", "Welcome Wizard");
            Complete(true);
        }

        public override Task Activated()
        {
            InProgress = true;
			// Task.Run unwraps the async lambda, so the returned task finishes when
			// FetchRepositories finishes. The fetch starts on a thread-pool thread, which is why
			// the callback moves its list update to the dispatcher.
			return System.Threading.Tasks.Task.Run(() =>
			{
				return FetchRepositories();
			});
        }

        public bool ValidateInteractively()
        {
            // Always true, so Finish does not re-check the destination.
            return true;
        }

        public bool Validate()
        {
            // Requires a selected repository and an existing destination with no files and no
            // subfolders. The && chain stops early, so a missing folder is never listed. Example:
            // a folder holding only .git fails the subfolder test.
            var valid = !string.IsNullOrWhiteSpace(Destination)
                        && FileHelper.DirectoryExists(Destination)
                        && System.IO.Directory.GetFiles(Destination).Length == 0
                        && System.IO.Directory.GetDirectories(Destination).Length == 0
                        && null != SelectedRepository; 

            // Validation has a side effect: a failing check sets the message shown to the user,
            // and a passing one clears it.
            if (!valid)
            {
                ValidationError = Messages.InvalidRepoClonePath;
                return valid;
            }
           
            ValidationError = "";
            return valid;
        }

        public override void Finish()
        {
            if (!ValidateInteractively()) return;
            // Raises the cancel flag. FetchRepositories resets it to false the next time it
            // starts.
            CancelHostedQueries = true;
            // These keys must match the ones read by CloneRepositoryStageViewModel.Activated.
            ConfigurationManager.SetTempValue("OnboardingCloneSelectedRepo", SelectedRepository);
            ConfigurationManager.SetTempValue("OnboardingCloneDestination", Destination);
            Complete(true);
        }

        private bool _nextEnabled;

        public override bool NextButtonEnabled => _nextEnabled;

        private void EnableNext() => SetProperty(ref _nextEnabled, Validate(), nameof(NextButtonEnabled));

        #endregion

        #region Command Registration

        private void RegisterCommands()
        {

            // The destination browse command is always enabled.
            RegisterCommand(RoutedCommands.DestinationCommand, p => true, p => BrowseDest());
        }

        #endregion

        #region Command Handlers

        private void BrowseDest()
        {
            // The current destination seeds the folder dialog. A null result means no folder was
            // chosen, and Destination is kept.
            var dest = WindowsOSHelper.BrowseForFolder(Messages.SetDestinationPath, Destination);
            if (null != dest)
            {
                Destination = dest;
            }
        }

        #endregion

        public async System.Threading.Tasks.Task FetchRepositories()
        {
            CancelHostedQueries = false;

            AccountBeingUsed = AccountManager.GetDefaultAccount<ScmAccount>();
            // With no default SCM account the method returns early: no query runs,
            // HostQueryInProgress stays false and the list is left as it was.
            if (null == AccountBeingUsed)
            {
                return;
            }

            var parameters = new HostingRepoListParams(AccountBeingUsed);
            // Also requests followed repositories and organisation repositories.
            parameters.IncludeFollowing = true;
            parameters.IncludeOrganisations = true;
	        HostQueryInProgress = true;

            // Created on the first fetch and reused by later activations.
            if (null == HostingHandler)
            {
                HostingHandler = new HostingHandler(InteractionsManager, WebManager, HostManager);
            }

            try
            {
                // Each result batch passed to the callback is merged into Repositories.
                // CancellationToken.None means the query cannot be cancelled through a token.
                await HostingHandler.GetRepositories(parameters, (p, r) => RepositoriesListCallback(p, r.Result), System.Threading.CancellationToken.None);
            }
			catch (Exception ex)
			{
			    // Clears the busy flag before showing the error. Dispatcher.Invoke blocks this
			    // thread until the dialog call returns on the UI thread.
			    HostQueryInProgress = false;
			    Dispatcher.Invoke(() => { 
                    NotificationsManager.ShowErrorDialog(
					    Messages.HostLoginErrorTitle,
					    string.Format(Messages.HostLoginErrorMsg, parameters.Account.HostInstance.Host.DisplayName, ExceptionHelper.GetErrorAdvice(ex)),
					    ExceptionHelper.GetErrorDetails(ex)
					);
                });
			}
        }

        private bool RepositoriesListCallback(HostingRepoListParams parameters, IEnumerable<HostedRepo> hostedRepos)
        {
            // Deduplicates against the current list only: a repository already shown is skipped,
            // while two equal entries in the same batch are both added. Collecting into tmp first
            // keeps the list change to a single AddRange.
            var tmp = new SmartCollection<HostedRepo>();
            foreach (var hostedRepo in hostedRepos)
            {
                if (!Repositories.Contains(hostedRepo))
                {
                    tmp.Add(hostedRepo);
                }
            }

			// Adds on the dispatcher thread, invoking synchronously when called from a background
			// thread, so HostQueryInProgress is cleared only after the items are in place.
			if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.Invoke(() =>
				{
					if (tmp.Count > 0)
					{
	                    Repositories.AddRange(tmp);
					}
				});
			}
			else
			{
				if (tmp.Count > 0)
				{
                    Repositories.AddRange(tmp);
				}
			}
            HostQueryInProgress = false;
            return true;
        }
    }
}
