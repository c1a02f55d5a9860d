/*
 * Drives the welcome wizard. It sorts the supplied stages, tracks the current one, and moves to
 * the first uncompleted stage whenever the current stage ends completed, setting DialogResult to
 * true when none remain. Next finishes the current stage and skip-stage asks it to skip; both then
 * try to advance. Skip and Cancel end the wizard at once, with true or false. The injected
 * managers are checked for null and stored as properties.
 */
using System;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.UI;
using SourceTree.UI.ViewModel.Welcome;
using SourceTree.Utils;
using SourceTree.Web;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SourceTree.UI.ViewModel.Welcome
{
    public class WelcomeWizardWindowViewModel : ReactiveObject
    {
        #region - Fields -

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(WelcomeWizardWindowViewModel));

        /// <summary>
        /// Null until the wizard finishes, is skipped or is cancelled.
        /// </summary>
        private bool? _dialogResult;

        private ObservableAsPropertyHelper<string> _nextButtonLabel;

        private IStage _currentPage;

        #endregion

        #region - Constructors -

        public WelcomeWizardWindowViewModel(
            IBookmarkManager bookmarkManager,
            IInteractionsManager interactionsManager,
            IWebManager webManager,
            IDispatcher dispatcher,
            IConfigurationManager configurationManager,
            IAccountManager accountManager,
            IRepositoryManager repositoryManager,
            IDvcsManager dvcsManager,
            IRepoProcessFactory repoProcessFactory,
            IDownloadManager downloadManager,
            IHostManager hostManager,
            IHostUiManager hostUiManager,
            INotificationsManager notificationsManager,
            IEnumerable<IStage> stages)
        {
            Require.ArgumentNotNull(() => interactionsManager);
            Require.ArgumentNotNull(() => webManager);
            Require.ArgumentNotNull(() => bookmarkManager);
            Require.ArgumentNotNull(() => dispatcher);
            Require.ArgumentNotNull(() => configurationManager);
            Require.ArgumentNotNull(() => accountManager);
            Require.ArgumentNotNull(() => repositoryManager);
            Require.ArgumentNotNull(() => dvcsManager);
            Require.ArgumentNotNull(() => repoProcessFactory);
            Require.ArgumentNotNull(() => downloadManager);
            Require.ArgumentNotNull(() => hostManager);
            Require.ArgumentNotNull(() => hostUiManager);
            Require.ArgumentNotNull(() => notificationsManager);

            InteractionsManager = interactionsManager;
            WebManager = webManager;
            BookmarkManager = bookmarkManager;
            Dispatcher = dispatcher;
            ConfigurationManager = configurationManager;
            AccountManager = accountManager;
            RepositoryManager = repositoryManager;
            DvcsManager = dvcsManager;
            RepoProcessFactory = repoProcessFactory;
            DownloadManager = downloadManager;
            HostManager = hostManager;
            HostUiManager = hostUiManager;
            NotificationsManager = notificationsManager;

            // OrderBy(s => s) relies on each stage's IComparable, which AbstractStage implements,
            // so stages sort by OrderIndex and then by type name.
            Stages = new ReactiveUI.Legacy.ReactiveList<IStage>(
                stages.OrderBy(s => s));
            // Change tracking makes the list report property changes of its stages, such as
            // Completed, and not only additions and removals.
            Stages.ChangeTrackingEnabled = true;

            // The label is recomputed only when CurrentPage changes, and it reads Finish once no
            // stage other than the current one is left uncompleted.
            _nextButtonLabel = this
                .WhenAnyValue(vm => vm.CurrentPage)
                .Select(
                    stg => Stages.FirstOrDefault(s => !s.Completed && !ReferenceEquals(s, stg)) == null
                             ? Labels.Finish
                             : Labels.Next)
                .ToProperty(
                    this,
                    vm => vm.NextButtonLabel,
                    Labels.Next);

            // Each command runs on the main thread scheduler and has no can-execute condition, so
            // the command itself never checks a stage's NextButtonEnabled.
            NextCommand = ReactiveCommand.Create(Next, null, RxApp.MainThreadScheduler);
            SkipStageCommand = ReactiveCommand.Create(SkipStage, null, RxApp.MainThreadScheduler);
            SkipCommand = ReactiveCommand.Create(Skip, null, RxApp.MainThreadScheduler);
            CancelCommand = ReactiveCommand.Create(Cancel, null, RxApp.MainThreadScheduler);

            // Throws if no stages were supplied; the wizard needs at least one. Like MoveToNextPage it starts at the
            // first stage not yet completed (the installation stage always is, and has no page of its own).
            CurrentPage = Stages.FirstOrDefault(s => !s.Completed) ?? Stages.First();

            // The returned task is not awaited, so activation runs synchronously up to its first
            // await, and any later failure is not observed here.
            CurrentPage.Activated();
        }

        #endregion

        public ReactiveCommand<Unit, Unit> NextCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ReactiveCommand<Unit, Unit> SkipStageCommand { get; }

        public ReactiveCommand<Unit, Unit> SkipCommand { get; }

        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public string NextButtonLabel => _nextButtonLabel.Value;

        public IStage CurrentPage
        {
            get => _currentPage;
            private set => this.RaiseAndSetIfChanged(ref _currentPage, value);
        }

        public ReactiveUI.Legacy.ReactiveList<IStage> Stages { get; }

        private void Next()
        {
            // Finish decides completion; if it leaves the stage uncompleted, MoveToNextPage keeps
            // the same page.
            CurrentPage.Finish();

            MoveToNextPage();
        }
        private void SkipStage()
        {
            // The base Skip does nothing, so the page changes only when the stage's own Skip marks
            // it completed.
            CurrentPage.Skip();

            MoveToNextPage();
        }

        private void MoveToNextPage()
        {
            if (CurrentPage.Completed)
            {
                // Searches from the start of the sorted list, so an earlier stage that is still
                // uncompleted is revisited before later ones. Example: with A done, B current and
                // just completed, and C pending, the result is C.
                var next = Stages.FirstOrDefault(s => !s.Completed);

                // The new page's activation is started on a thread-pool thread and not awaited,
                // unlike the first page, which is activated on the constructing thread.
                if (next != null)
                {
                    // Update Current Page
                    CurrentPage = next;

                    // Activate current page
                    Task.Run(() => CurrentPage.Activated());
                }
                else
                {
                    // No uncompleted stage remains, so the wizard ends successfully.
                    DialogResult = true;
                }
            }
        }

        private void Skip()
        {
            // Ends the wizard as successful without finishing or completing the remaining stages.
            DialogResult = true;
        }

        private void Cancel()
        {
            // False marks the wizard as aborted.
            DialogResult = false;
        }

        /// <summary>
        /// The manager properties hold the constructor arguments as given, and this class reads
        /// none of them itself.
        /// </summary>
        public IBookmarkManager BookmarkManager { get; }

        public IInteractionsManager InteractionsManager { get; }

        public IWebManager WebManager { get; }

        public IDispatcher Dispatcher { get; }

        public IConfigurationManager ConfigurationManager { get; }

        public IAccountManager AccountManager { get; }

        public IRepositoryManager RepositoryManager { get; }

        public IDvcsManager DvcsManager { get; }

        public IRepoProcessFactory RepoProcessFactory { get; }

        public IDownloadManager DownloadManager { get; }

        public IHostManager HostManager { get; }

        public IHostUiManager HostUiManager { get; }

        public INotificationsManager NotificationsManager { get; }
    }
}
