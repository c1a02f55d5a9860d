using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dragablz;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using SourceTree.Accounts;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.UI.Native;
using SourceTree.UI.Theme.Wpf.Controls;
using SourceTree.Utils;
using SourceTree.View.Repo;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;
using SourceTree.Web;
using System.Preferences;
using WinForms = System.Windows.Forms;
using SourceTree.Controls;
using SourceTree.Bookmarks;
using SourceTree.ViewModel.Bookmarks;
using SourceTree.Notifications;

namespace SourceTree.ViewModel
{
	/// <summary>
	/// The main window's data context: the services its menus, toolbar and panels act through.
	/// </summary>
	public class MainWindowViewModel : Notifier
	{
		public MainWindowViewModel(IRepositoryTabContainerViewModel repositoryTabContainerViewModel, ICustomActionsManager customActionsManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IConfigurationManager configurationManager, IInstanceManager instanceManager, ISchedulerManager schedulerManager, IWebManager webManager, IRepositoryMonitorManager repositoryMonitorManager, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager, IPreferencesManager preferencesManager, IRepoProcessFactory repoProcessFactory, IBookmarkManager bookmarkManager)
		{
			RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
			CustomActionsManager = customActionsManager;
			RepositoryManager = repositoryManager;
			TraceManager = traceManager;
			SourceTreeDispatcher = sourceTreeDispatcher;
			AccountManager = accountManager;
			FailureHandler = failureHandler;
			DvcsManager = dvcsManager;
			ConfigurationManager = configurationManager;
			InstanceManager = instanceManager;
			SchedulerManager = schedulerManager;
			WebManager = webManager;
			RepositoryMonitorManager = repositoryMonitorManager;
			SshKeyManager = sshKeyManager;
			NotificationsManager = notificationsManager;
			PreferencesManager = preferencesManager;
			RepoProcessFactory = repoProcessFactory;
			BookmarkManager = bookmarkManager;
			BookmarksPanelViewModel = new BookmarksPanelViewModel(bookmarkManager, repositoryManager, repositoryTabContainerViewModel);
		}

		public BookmarksPanelViewModel BookmarksPanelViewModel { get; }

		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }

		public ICustomActionsManager CustomActionsManager { get; }

		public IRepositoryManager RepositoryManager { get; }

		public ITraceManager TraceManager { get; }

		public IDispatcher SourceTreeDispatcher { get; }

		public IAccountManager AccountManager { get; }

		public IFailureHandler FailureHandler { get; }

		public IDvcsManager DvcsManager { get; }

		public IConfigurationManager ConfigurationManager { get; }

		public IInstanceManager InstanceManager { get; }

		public ISchedulerManager SchedulerManager { get; }

		public IWebManager WebManager { get; }

		public IRepositoryMonitorManager RepositoryMonitorManager { get; }

		public ISshKeyManager SshKeyManager { get; }

		public INotificationsManager NotificationsManager { get; }

		public IPreferencesManager PreferencesManager { get; }

		public IRepoProcessFactory RepoProcessFactory { get; }

		public IBookmarkManager BookmarkManager { get; }
	}
}
