/*
 * Contract for the view model that owns the repository tabs. It opens or activates a repository by
 * path, adds clones, closes and cycles through tabs, saves and reopens the open set, and runs a
 * batch of processes on the tab for a path. It also reports whether the flow and
 * large-file-support tools are installed, with tooltips and check-and-inform calls, and raises
 * property-change notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;

using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Repositories {
	public interface IRepositoryTabContainerViewModel : INotifyPropertyChanged {
		IRepoDialogContainer GetDialogContainer(Repository repo);
		void AddOrActivate(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null);

		void AddFreshClone(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null);

		void NotifyCurrentIncomingOutgoingCountsUpdated();

		ObservableConcurrentDictionary<string, Repository> RepositoriesInTabs { get; }

		Repository SelectedRepository { get; }

		void CloseTab(object s);

		IRepoTabViewModel SelectedRepoTabViewModel { get; }

		void CloseTabForPath(string path);

		void AddCloneNew(HostedRepo hostedRepo = null);
		void AddCloneNew(string cloneUrl, RepositoryRemoteProjectLink link = null);

		IRepoTabViewModel GetRepoTabViewModel(string path);

		/// <summary>
		/// Optional arguments: refreshRemotes defaults to false and postAction to null, so only the
		/// first five must be passed.
		/// </summary>
		void ExecuteProcessesOnRepoTab(string path, IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes = false,
		                               Action<int> postAction = null);

		ObservableCollection<IBaseTabViewModel> Tabs { get; set; }

		void ReopenTabs();

		void SaveOpenTabs();

		void CloseCurrentTab();

		void SelectNextTab();

		void SelectPreviousTab();

		void CheckConfigForAllTabs();

		void OpenNewTab();

		bool OpenRepoInTab(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null);

		/// <summary>
		/// A call with just a path binds to this overload, not the defaulted one above, because C#
		/// prefers the candidate that needs no default arguments.
		/// </summary>
		bool OpenRepoInTab(string path);
		void OpenRepoInTab(BookmarkNode bookmarkNode);

		string FlowToolTip { get; set; }
		bool FlowIsInstalled { get; }

		string LargeFileSupportToolTip { get; set; }

		bool LargeFileSupportIsInstalled { get; }

		Task RefreshToolBarAndMenu();

		bool CheckAndInformUserIfFlowIsNotInstalled();

		bool CheckAndInformUserIfLargeFileSupportIsNotInstalled();
		Func<IEnumerable<IBaseTabViewModel>> FetchVisualTabOrderCallback { get; set; }
		int SelectedTabIndex { get; set;}
	}
}
