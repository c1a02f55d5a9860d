/*
 * Holds the source, destination and repository type the user enters, and three commands act on
 * them: clone the source into the destination, open the destination as an existing working copy,
 * or create a new repository there. Setting Source keeps Destination in step with the default
 * folder derived from the source, as long as the user has not typed a different one. Clone first
 * detects the repository type, then runs the handler's clone process in a modal process window.
 * Only when that window reports success does it link the remote project, open the tab and add a
 * bookmark. IsBusy covers the whole clone and blocks a second one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.Notifications;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Gets a repository into a tab: clones a URL or path into a folder, adds an existing working
    /// copy, or creates a new repository.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<CloneNewDialogViewModel, View.Dialogs.CloneNewDialog>))]
    public class CloneNewDialogViewModel : ReactiveObject
    {
        private CloneNewAddMode _mode;
        private string _source;
        private string _destination;
        /// <summary>
        /// Starts as Git. Clone overwrites it with the detected type, and Create uses whatever
        /// value it holds.
        /// </summary>
        private RepoType _repoType = RepoType.Git;
        /// <summary>
        /// Shows the progress or error message from Clone. It is set to null once the source is
        /// recognised.
        /// </summary>
        private string _sourceStatus;
        /// <summary>
        /// True for the whole of Clone. CloneCommand's can-execute reads it.
        /// </summary>
        private bool _isBusy;

        public CloneNewDialogViewModel(IRepositoryTabContainerViewModel repositoryTabContainerViewModel, IRepositoryManager repositoryManager,
            IDvcsManager dvcsManager, IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager,
            INotificationsManager notificationsManager, IBookmarkManager bookmarkManager)
        {
            BookmarkManager = bookmarkManager;
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            RepositoryManager = repositoryManager;
            DvcsManager = dvcsManager;
            ConfigurationManager = configurationManager;
            ProcessDialogViewManager = processDialogViewManager;
            NotificationsManager = notificationsManager;
            // Enabled only while no clone runs and both source and destination are non-blank. The
            // IsBusy check is what stops a second clone starting while the first awaits type
            // detection.
            CloneCommand = new RelayCommand(async p => await Clone(), p => !IsBusy && !string.IsNullOrWhiteSpace(Source) && !string.IsNullOrWhiteSpace(Destination));
            // Needs the destination folder to exist. Whether it is a repository is checked only
            // when the command runs.
            AddWorkingCopyCommand = new RelayCommand(p => AddWorkingCopy(), p => !string.IsNullOrWhiteSpace(Destination) && Directory.Exists(Destination));
            // A non-blank destination is enough, because Create makes the folder itself.
            CreateCommand = new RelayCommand(p => Create(), p => !string.IsNullOrWhiteSpace(Destination));
            // A null result from the folder browser leaves Destination unchanged, because of the
            // ?? fallback.
            BrowseDestinationCommand = new RelayCommand(p => Destination = WindowsOSHelper.BrowseForFolder(Localisation.Messages.SetDestinationPath, Destination) ?? Destination);
        }

        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }
        public IRepositoryManager RepositoryManager { get; }
        public IDvcsManager DvcsManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IProcessDialogViewManager ProcessDialogViewManager { get; }
        public INotificationsManager NotificationsManager { get; }
        public IBookmarkManager BookmarkManager { get; }

        public CloneNewAddMode Mode
        {
            get => _mode;
            set => this.RaiseAndSetIfChanged(ref _mode, value);
        }

        /// <summary>
        /// The URL or path to clone; a new one proposes a destination folder.
        /// </summary>
        public string Source
        {
            get => _source;
            set
            {
                // The old source is captured before the set, so that the default folder it
                // produced can be compared with the current destination.
                var previous = _source;
                this.RaiseAndSetIfChanged(ref _source, value);
                // A destination equal to the old source's default counts as untouched and follows
                // the new source. One the user typed differs from that default, so it is kept.
                if (string.IsNullOrEmpty(Destination) || Destination == RepoHelper.GetDefaultCloneDestination(previous, ConfigurationManager))
                    Destination = RepoHelper.GetDefaultCloneDestination(value, ConfigurationManager);
            }
        }

        /// <summary>
        /// The hosted project the source belongs to; a successful clone is linked to it.
        /// </summary>
        public RepositoryRemoteProjectLink RemoteProjectLink { get; set; }

        public string Destination
        {
            get => _destination;
            set => this.RaiseAndSetIfChanged(ref _destination, value);
        }

        public RepoType RepoType
        {
            get => _repoType;
            set => this.RaiseAndSetIfChanged(ref _repoType, value);
        }

        public string SourceStatus
        {
            get => _sourceStatus;
            private set => this.RaiseAndSetIfChanged(ref _sourceStatus, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        public ICommand CloneCommand { get; }
        public ICommand AddWorkingCopyCommand { get; }
        public ICommand CreateCommand { get; }
        public ICommand BrowseDestinationCommand { get; }

        /// <summary>
        /// Run when the panel is shown: proposes a destination for the source already entered.
        /// </summary>
        public void Activate()
        {
            // Fills in only an empty destination, so a folder the user already chose survives
            // reopening the panel.
            if (string.IsNullOrEmpty(Destination) && !string.IsNullOrEmpty(Source))
                Destination = RepoHelper.GetDefaultCloneDestination(Source, ConfigurationManager);
        }

        private async Task Clone()
        {
            // Disables CloneCommand. The finally block resets it on every exit, including the
            // early return and any exception.
            IsBusy = true;
            try
            {
                SourceStatus = Localisation.Messages.CloneCheckingSource;
                var output = new StringBuilder();
                var type = await RepositoryManager.DetermineRepoTypeFromPathOrUrl(Source, output);
                // None means the source was recognised as no repository type. The method returns
                // with only a status message, and finally clears IsBusy.
                if (type == RepoType.None)
                {
                    SourceStatus = Localisation.Messages.NotAValidSourcePathURL;
                    return;
                }
                RepoType = type;
                SourceStatus = null;
                var handler = DvcsManager.GetRepositoryHandler(type);
                // The clone runs with the handler's own clone options.
                var process = handler.GetCloneProcess(Source, Destination, handler.GetCloneOptions());
                var window = new ProcessWindow();
                var windowViewModel = new ProcessWindowViewModel(null, ProcessDialogViewManager);
                window.DataContext = windowViewModel;
                // Owner ties the modal process window to the current window.
                window.Owner = WindowsOSHelper.GetCurrentWindow();
                windowViewModel.BeginProcess($"Cloning from {Source} to {Destination}", new List<IRepoProcess> { process }, false);
                // ShowDialog gives a bool?, and only true counts as success. False or null skips
                // the link, tab and bookmark steps.
                if (System.Interfaces.DialogFactoryAbstract.ShowDialog(window) == true)
                {
                    // The project link is saved into the cloned repository's config before the tab
                    // is opened.
                    if (RemoteProjectLink != null)
                    {
                        var repo = RepositoryManager.GetRepositoryForPath(Destination);
                        repo.RemoteProjectLinks.Add(RemoteProjectLink);
                        repo.SaveConfig();
                    }
                    RepositoryTabContainerViewModel.AddFreshClone(Destination);
                    // The bookmark name is the destination's last folder. For example,
                    // "C:\src\app\" is trimmed to "C:\src\app", giving "app". Without the trim,
                    // Path.GetFileName would return an empty string.
                    if (!BookmarkManager.IsRepositoryBookmarked(Destination))
                        BookmarkManager.AddBookmark(RepositoryManager.GetRepositoryForPath(Destination), Path.GetFileName(Destination.TrimEnd('\\', '/')), null);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void AddWorkingCopy()
        {
            // Only a folder the manager recognises as a repository is opened. Otherwise a
            // notification shows the path, if a notifications manager was supplied.
            if (RepositoryManager.IsRepo(Destination))
                RepositoryTabContainerViewModel.OpenRepoInTab(Destination);
            else
                NotificationsManager?.ShowNotificationDialog(Localisation.Messages.NotAValidSourcePathURL, Destination);
        }

        private void Create()
        {
            // Directory.CreateDirectory does nothing for an existing folder and also creates any
            // missing parent folders.
            Directory.CreateDirectory(Destination);
            // Uses the RepoType currently held, which is Git unless it was changed or set by an
            // earlier clone.
            var handler = DvcsManager.GetRepositoryHandler(RepoType);
            var process = handler.GetCreateRepoProcess(Destination);
            // Run's result decides the outcome. On success the new repository opens in a tab; on
            // failure the process's error output is shown.
            if (process.Run())
                RepositoryTabContainerViewModel.OpenRepoInTab(Destination);
            else
                NotificationsManager?.ShowNotificationDialog(Localisation.Labels.Error, process.ErrorOutput);
        }
    }
}
