/*
 * Holds the view models behind the new-tab pages: local bookmarks, remote hosted projects, and
 * clone, add or create. They are built from the application root's services and the tab container
 * passed in. Cloning a remote repository hands the remote page's selection to the container. The
 * tab has no icon, disposes nothing and matches no string.
 */
using System.ComponentModel;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Localisation;
using SourceTree.View;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Bookmarks;
using SourceTree.ViewModel.Hosted;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The new-tab page: open a local repository, browse remote ones, clone, add or create.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<NewTabViewModel, NewTabView>))]
    public class NewTabViewModel : ReactiveObject, IBaseTabViewModel
    {
        private int _selectedPanelIndex;
        /// <summary>
        /// Starts as the localised new-tab label; the setter notifies bindings only on a real
        /// change.
        /// </summary>
        private string _tabTitle = Labels.NewTab;
        private string _repositoryTooltip;

        public NewTabViewModel(IRepositoryTabContainerViewModel container)
        {
            var app = AppRoot.Current;
            LocalVM = new BookmarksPanelViewModel(app.BookmarkManager, app.RepositoryManager, container);
            RemoteVM = new HostedProjectsViewModel(app.AccountManager);
            CloneVM = new CloneNewDialogViewModel(container, app.RepositoryManager, app.DvcsManager, app.ConfigurationManager, app.ProcessDialogViewManager, app.NotificationsManager, app.BookmarkManager);
            // Reads RemoteVM's selection when run, and is disabled while nothing is selected
            // there.
            CloneRemoteCommand = new RelayCommand(p => container.AddCloneNew(RemoteVM.SelectedRepository), p => RemoteVM.SelectedRepository != null);
        }

        /// <summary>
        /// The page shown, as a NewTabPanelIndex.
        /// </summary>
        public int SelectedPanelIndex
        {
            get => _selectedPanelIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedPanelIndex, value);
        }

        public BookmarksPanelViewModel LocalVM { get; }

        public HostedProjectsViewModel RemoteVM { get; }

        /// <summary>
        /// Serves the clone, add and create pages.
        /// </summary>
        public CloneNewDialogViewModel CloneVM { get; }

        public ICommand CloneRemoteCommand { get; }

        public string TabTitle
        {
            get => _tabTitle;
            set => this.RaiseAndSetIfChanged(ref _tabTitle, value);
        }

        public string RepositoryTooltip
        {
            get => _repositoryTooltip;
            set => this.RaiseAndSetIfChanged(ref _repositoryTooltip, value);
        }

        public string TabIcon => null;

        public void Dispose()
        {
        }

        /// <summary>
        /// Always false, so no string ever compares equal to this tab.
        /// </summary>
        public bool Equals(string other) => false;
    }
}
