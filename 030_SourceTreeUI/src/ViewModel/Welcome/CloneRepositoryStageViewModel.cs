/*
 * Runs the clone step of the welcome wizard. On activation it reads the repository and destination
 * stored as temporary configuration values by the selection stage, checks the destination, and
 * launches a clone process from the matching DVCS handler. The process's output, error and
 * completion events are moved onto the dispatcher thread, where they update StatusText, the
 * Continue/Retry label and CloneInProgress. On success the clone is bookmarked, linked to its
 * remote project and opened in a tab before the stage completes. On failure an error dialog is
 * shown and the stage completes unsuccessfully. Next is enabled through EnableNext, which is
 * called when there is nothing to clone or after a clone finishes.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using WeeGems;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.Web;
using SourceTree.Utils.Command;

namespace SourceTree.UI.ViewModel.Welcome
{
    /// <summary>
    /// Exported through MEF as an IStage, so the container builds it with the importing constructor
    /// below.
    /// </summary>
    [Export(typeof(IStage))]
    [TypeConverter(typeof(ViewModelToViewConverter<CloneRepositoryStageViewModel, SourceTree.UI.View.Welcome.CloneRepositoryStagePanel>))]
    public class CloneRepositoryStageViewModel
        : AbstractStage
    {
        static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(CloneRepositoryStageViewModel));
        private string source;
        private string destination;
        private SourceTree.Api.Host.Scm.Model.HostedRepo _selectedRepository;
        /// <summary>
        /// True from just before the process is launched until its Completed handler runs on the
        /// dispatcher thread. Validate reads it to decide whether Next and Finish are allowed.
        /// </summary>
        private bool _cloneInProgress;
        private string continueRetryLabel;
        private string _statusText;
        private int _percentCloned;

        /// <summary>
        /// Each dependency is null-checked and stored. The status text and button label start at
        /// their downloading and Continue defaults, which the clone events later overwrite.
        /// </summary>
        [ImportingConstructor]
        public CloneRepositoryStageViewModel(
            INotificationsManager notificationsManager,
            IConfigurationManager configurationManager,
            IAnalyticsDataManager analyticsDataManager,
            IDvcsManager dvcsManager,
            Scheduler.IDispatcher dispatcher,
            IAccountManager accountManager,
            IBookmarkManager bookmarkManager,
            IRepositoryManager repositoryManager,
            IRepositoryTabContainerViewModel repositoryTabContainerViewModel
        )
            : base(notificationsManager, configurationManager, analyticsDataManager)
        {
            if (null == dvcsManager)
                throw new ArgumentNullException("dvcsManager");
            DvcsManager = dvcsManager;
            if (null == dispatcher)
                throw new ArgumentNullException("dispatcher");
            Dispatcher = dispatcher;
            if (null == accountManager)
                throw new ArgumentNullException("accountManager");
            AccountManager = accountManager;
            if (null == bookmarkManager)
                throw new ArgumentNullException("bookmarkManager");
            BookmarkManager = bookmarkManager;
            if (null == repositoryManager)
                throw new ArgumentNullException("repositoryManager");
            RepositoryManager = repositoryManager;
            if (null == repositoryTabContainerViewModel)
                throw new ArgumentNullException("repositoryTabContainerViewModel");
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;

            StatusText = Messages.DownloadingTitle;
            ContinueRetryLabel = Labels.Continue;
        }

        #region Public Properties

        public override int OrderIndex { get { return 7000; } }

        public override string Title
        {
            get { return Labels.OnboardingCloneRepositoryStageTitle; }
        }

        public override bool CanSkip
        {
            get { return true; }
        }

        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }

        public IDvcsManager DvcsManager { get; }

        public Scheduler.IDispatcher Dispatcher { get; }

        public IWebManager WebManager { get; }

        public IRepoProcessFactory RepoProcessFactory { get; }

        public IBookmarkManager BookmarkManager { get; }

        public IAccountManager AccountManager { get; }

        public IRepositoryManager RepositoryManager { get; }

        public string StatusText
        {
            get { return _statusText; }
            set { SetProperty(ref _statusText, value); }
        }

        public int PercentCloned
        {
            get { return _percentCloned; }
            set { SetProperty(ref _percentCloned, value); }
        }

        public SourceTree.Api.Host.Scm.Model.HostedRepo SelectedRepository
        {
            get { return _selectedRepository; }
            set { SetProperty(ref _selectedRepository, value); }
        }

	    public override System.Threading.Tasks.Task Activated()
	    {
			InProgress = true;
			AnalyticsDataManager.AddInteraction("clone", "Source", "Welcome Wizard");

			// The key matches the one written by SelectRepositoryStageViewModel.Finish.
			SelectedRepository = ConfigurationManager.GetTempValue<SourceTree.Api.Host.Scm.Model.HostedRepo>("OnboardingCloneSelectedRepo");
			// A skipped selection leaves no repository: there is nothing to clone.
			if (SelectedRepository == null)
			{
				// Completes successfully and enables Next, since Validate is true while no clone
				// runs.
				Complete(true);
				EnableNext();
				return System.Threading.Tasks.Task.CompletedTask;
			}
			source = SelectedRepository.GetCloneUrl();

			// Resolved to an absolute path before any checks, so the emptiness test, bookmark name
			// and tab all use the same full path.
			destination = System.IO.Path.GetFullPath(ConfigurationManager.GetTempValue<string>("OnboardingCloneDestination"));
			destination = destination.Trim();
			try
			{
				var fileExists = FileHelper.DirectoryExists(destination);
				// Only top-level files count here, so a destination holding just subfolders passes
				// and the clone is attempted. On a folder with files the method returns without
				// starting a clone and without calling EnableNext.
				if (fileExists && System.IO.Directory.GetFiles(destination).Length > 0)
				{
					NotificationsManager.ShowNotificationDialog(Messages.CloneDirNotEmptyTitle, string.Format(Messages.CloneDirNotEmptyMsg, destination));
					return System.Threading.Tasks.Task.CompletedTask;
				}
			}
			catch (Exception ex)
			{
			    // Any exception from the existence or listing check, such as an access error, is
			    // reported with its full message, and no clone starts.
			    NotificationsManager.ShowErrorDialog(Messages.CloneDirErrorTitle, string.Format(Messages.CloneDirErrorMsg, destination, SourceTree.Shared.DebugTools.FullExceptionMessage(ex)));
				return System.Threading.Tasks.Task.CompletedTask;
			}

			// Only the parent directory chain of the destination is ensured here, not the
			// destination folder itself.
			if (!FileHelper.EnsurePathExists(FileHelper.GetDirectoryName(destination)))
			{
                NotificationsManager.ShowErrorDialog(Messages.CloneDirErrorTitle, string.Format(Messages.CloneDirErrorMsg, destination, "Unknown error"));
                return System.Threading.Tasks.Task.CompletedTask;
            }

            StartClone();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public bool CloneInProgress
        {
            get { return _cloneInProgress; }
            set { SetProperty(ref _cloneInProgress, value); }
        }

        public string ContinueRetryLabel
        {
            get { return continueRetryLabel; }
            set { SetProperty(ref continueRetryLabel, value); }
        }

        private void StartClone()
        {
            CloneOptions cloneOptions = null;
            // Picks the DVCS whose acronym equals the repository's ScmId, ignoring case. With no
            // match, or with no handler, the failure is only logged: no process starts and
            // CloneInProgress stays false.
            var dvcs = DvcsManager.Dvcses.FirstOrDefault(d => d.Acronym.Equals(SelectedRepository.ScmId, StringComparison.InvariantCultureIgnoreCase));
            if (null == dvcs)
            {
                Logger.Error("Dvcs is unavailable for ScmId [{0}]", SelectedRepository.ScmId);
                return;
            }
            var repoHandler = dvcs.GetHandler();
            if (null == repoHandler)
            {
                Logger.Error("Handler unavailable for DVCS [{0}]", dvcs.Name);
                return;
            }
            cloneOptions = repoHandler.GetCloneOptions();
            // Requests a working copy as part of the clone.
            cloneOptions.GetWorkingCopy = true;
            var rp = repoHandler.GetCloneProcess(source, destination, cloneOptions);

            PercentCloned = 0;
            StatusText = string.Format(Labels.OnboardingRepositoryCloning, source, destination);

            // All three handlers are attached before Launch, so no early event is missed.
            rp.Completed += CloneProcessOnCompleted;
            rp.OutputReceived += CloneProcessOnOutputReceived;
            rp.ErrorOutputReceived += CloneProcessOnErrorOutputReceived;

            CloneInProgress = true;
            rp.Launch();
        }

        private void CloneProcessOnErrorOutputReceived(object sender, EventArgs e)
        {
			// When raised off the dispatcher thread, the handler re-posts itself there and
			// returns, so the label change happens on the UI thread. Any error output switches the
			// button label to Retry.
			if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.InvokeAsync(() =>
				{
					CloneProcessOnErrorOutputReceived(sender, e);
				});
				return;
			}
            ContinueRetryLabel = Labels.Retry;
        }

        private void CloneProcessOnOutputReceived(object sender, EventArgs e)
        {
			if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.InvokeAsync(() =>
				{
					CloneProcessOnOutputReceived(sender, e);
				});
				return;
			}
		    // The status shows the second-to-last segment of Output after splitting on CR and LF.
		    // Example: "Receiving 10%\rReceiving 20%\r" splits to ["Receiving 10%", "Receiving
		    // 20%", ""], so the status becomes "Receiving 20%". An empty segment leaves the status
		    // unchanged.
		    var rm = sender as RepoProcess;
            if (!string.IsNullOrEmpty(rm.Output))
            {
                var sp = rm.Output.Split(new[] {'\r', '\n'});
                if (sp.Length > 1)
                {
                    var lp = sp[sp.Length - 2];
                    if (!string.IsNullOrEmpty(lp))
                    {
                        StatusText = lp;
                    }
                }
            }

	        CollectionViewSource.GetDefaultView(this)?.Refresh();
        }

        private void CloneProcessOnCompleted(object sender, EventArgs e)
        {
			// Same re-posting as the other handlers, so all completion work runs on the dispatcher
			// thread.
			if (System.Threading.Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.InvokeAsync(() =>
				{
					CloneProcessOnCompleted(sender, e);
				});
				return;
			}
            // Cleared first, so the EnableNext calls below see Validate return true.
            CloneInProgress = false;
            PercentCloned = 100;
            var rp = sender as RepoProcess;
            if (rp != null)
            {
                rp.Completed -= CloneProcessOnCompleted;
                if (rp.Success)
                {
                    // Builds a repository model for the new clone, using the handler for the
                    // repository type detected at the destination. It is then bookmarked under the
                    // destination's last path component; for example C:\src\app gives app.
                    var repo = new Repository(AccountManager, RepositoryManager, DvcsManager.GetRepositoryHandler(RepositoryManager.DetermineRepoType(destination)), ConfigurationManager, destination, Dispatcher);
                    var l = SelectedRepository.GetRemoteProjectLink();
                    BookmarkManager.AddBookmark(repo, SourceTree.Utils.Extensions.LastPathComponent(destination), null);
                    // A remote project link from the hosted repository is added and saved to the
                    // repository's config. Without one, links are autodetected instead.
                    if (null != l)
                    {
                        repo.RemoteProjectLinks.Add(l);
                        repo.SaveConfig();
                    } else {
                        repo.AutodetectRemoteProjectLinks();
                    }
                    // Opens the clone in a tab by its path before the stage reports success.
                    RepositoryTabContainerViewModel.AddFreshClone(repo.Path, SourceTree.Shared.RepoViewMode.Personalised, null);
                    Complete(true);
                    this.StatusText = string.Format("Successfully cloned {0} {1}", source, destination);

                    EnableNext();
                    return;
                }

                // Failure path: the process's error output is shown, Next is enabled, and control
                // falls through to Complete(false).
                NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, rp.ErrorOutput);
                
                EnableNext();
            }
            
            // failed, back to last stage
            Complete(false);
        }

        #endregion

        #region IStage implementation

        /// <summary>
        /// Same as Validate: a running clone blocks Next and Finish.
        /// </summary>
        public bool ValidateInteractively()
        {
            return Validate();
        }

        public bool Validate()
        {
            return CloneInProgress == false;
        }

        /// <summary>
        /// Finish is ignored while a clone is running. Otherwise the stage completes successfully,
        /// even if no clone was ever started.
        /// </summary>
        public override void Finish()
        {
            if (!ValidateInteractively()) return;
            Complete(true);
        }

        private bool _nextEnabled;

        public override bool NextButtonEnabled => _nextEnabled;

        /// <summary>
        /// Stores Validate's result and raises change notification under NextButtonEnabled's name,
        /// because the backing field does not share the property's name.
        /// </summary>
        private void EnableNext() => SetProperty(ref _nextEnabled, Validate(), nameof(NextButtonEnabled));

        #endregion
    }
}
