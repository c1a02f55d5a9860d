using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Repositories
{
    // Scaffold while the container is written.
    public partial class RepositoryTabContainerViewModel
    {
        public IRepoDialogContainer GetDialogContainer(Repository repo) => throw new NotImplementedException();
        public void AddOrActivate(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null) => throw new NotImplementedException();
        public void AddFreshClone(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null) => throw new NotImplementedException();
        public void NotifyCurrentIncomingOutgoingCountsUpdated() => throw new NotImplementedException();
        public ObservableConcurrentDictionary<string, Repository> RepositoriesInTabs => throw new NotImplementedException();
        public Repository SelectedRepository => throw new NotImplementedException();
        public void CloseTab(object s) => throw new NotImplementedException();
        public IRepoTabViewModel SelectedRepoTabViewModel => throw new NotImplementedException();
        public void CloseTabForPath(string path) => throw new NotImplementedException();
        public void AddCloneNew(HostedRepo hostedRepo = null) => throw new NotImplementedException();
        public void AddCloneNew(string cloneUrl, RepositoryRemoteProjectLink link = null) => throw new NotImplementedException();
        public IRepoTabViewModel GetRepoTabViewModel(string path) => throw new NotImplementedException();
        public void ExecuteProcessesOnRepoTab(string path, IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes = false, Action<int> postAction = null) => throw new NotImplementedException();
        public ObservableCollection<IBaseTabViewModel> Tabs { get; set; }
        public void ReopenTabs() => throw new NotImplementedException();
        public void SaveOpenTabs() => throw new NotImplementedException();
        public void CloseCurrentTab() => throw new NotImplementedException();
        public void SelectNextTab() => throw new NotImplementedException();
        public void SelectPreviousTab() => throw new NotImplementedException();
        public void CheckConfigForAllTabs() => throw new NotImplementedException();
        public void OpenNewTab() => throw new NotImplementedException();
        public bool OpenRepoInTab(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null) => throw new NotImplementedException();
        public bool OpenRepoInTab(string path) => throw new NotImplementedException();
        public void OpenRepoInTab(BookmarkNode bookmarkNode) => throw new NotImplementedException();
        public string FlowToolTip { get; set; }
        public bool FlowIsInstalled => throw new NotImplementedException();
        public string LargeFileSupportToolTip { get; set; }
        public bool LargeFileSupportIsInstalled => throw new NotImplementedException();
        public Task RefreshToolBarAndMenu() => throw new NotImplementedException();
        public bool CheckAndInformUserIfFlowIsNotInstalled() => throw new NotImplementedException();
        public bool CheckAndInformUserIfLargeFileSupportIsNotInstalled() => throw new NotImplementedException();
        public Func<IEnumerable<IBaseTabViewModel>> FetchVisualTabOrderCallback { get; set; }
        public int SelectedTabIndex { get; set;}
    }
}
