/*
 * Shows the welcome wizard as a modal dialog for IWizardManager callers such as OnboardingManager.
 * The constructor rejects null for every service and keeps every IStage export that MEF gathers
 * through ImportMany. Run passes all of them into a new WelcomeWizardWindow, makes the
 * application's main window its owner when there is one, and returns the result of ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Security;
using SourceTree.UI.View.Welcome;
using SourceTree.Web;
using SourceTree.Scheduler;
using SourceTree.Dvcss;
using SourceTree.Utils;
using SourceTree.Repositories;
using SourceTree.Download;
using SourceTree.Notifications;
using SourceTree.UI.ViewModel.Welcome;
using Application = System.Windows.Application;

namespace SourceTree.UI
{
	[Export(typeof(IWizardManager))]
	public class WelcomeWizardManager : IWizardManager
	{
		[ImportingConstructor]
		public WelcomeWizardManager(
			IBookmarkManager bookmarkManager,
			IInteractionsManager interactionsManager,
			IWebManager webManager,
			IDispatcher dispatcher,
			IConfigurationManager configurationManager,
			IAccountManager accountManager,
			IDvcsManager dvcsManager,
			IRepoProcessFactory repoProcessFactory,
			IDownloadManager downloadManager,
			IHostManager hostManager,
			IHostUiManager hostUiManager,
			INotificationsManager notificationsManager,
			IRepositoryManager repositoryManager,
			[ImportMany] IEnumerable<IStage> stages
		)
		{
			// Each null service throws ArgumentNullException naming its parameter; stages is not
			// checked.
			BookmarkManager = bookmarkManager ?? throw new ArgumentNullException("bookmarkManager");
			InteractionsManager = interactionsManager ?? throw new ArgumentNullException("interactionsManager");
			WebManager = webManager ?? throw new ArgumentNullException("webManager");
			Dispatcher = dispatcher ?? throw new ArgumentNullException("dispatcher");
			ConfigurationManager = configurationManager ?? throw new ArgumentNullException("configurationManager");
			AccountManager = accountManager ?? throw new ArgumentNullException("accountManager");
			DvcsManager = dvcsManager ?? throw new ArgumentNullException("dvcsManager");
			RepoProcessFactory = repoProcessFactory ?? throw new ArgumentNullException("repoProcessFactory");
			DownloadManager = downloadManager ?? throw new ArgumentNullException("downloadManager");
			HostManager = hostManager ?? throw new ArgumentNullException("hostManager");
			HostUiManager = hostUiManager ?? throw new ArgumentNullException("hostUiManager");
			NotificationsManager = notificationsManager ?? throw new ArgumentNullException("notificationsManager");
			RepositoryManager = repositoryManager ?? throw new ArgumentNullException("repositoryManager");

			// ImportMany supplies every exported IStage, or an empty set if there are none.
			Stages = stages;
		}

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

		public IEnumerable<IStage> Stages { get; }

		public bool? Run()
		{
			// A new window, and so a new view model, is built on every call, so wizard state does
			// not carry over between runs.
			var window = new WelcomeWizardWindow(
				BookmarkManager,
				InteractionsManager,
				WebManager,
				Dispatcher,
				ConfigurationManager,
				AccountManager,
				RepositoryManager,
				DvcsManager,
				RepoProcessFactory,
				DownloadManager,
				HostManager,
				HostUiManager,
				NotificationsManager,
				Stages
			);
			// WPF makes the first window created the application's MainWindow, so on a first
			// launch with no other window this new window can be MainWindow itself; the Equals
			// check stops it from becoming its own owner, which WPF rejects.
			if (Application.Current.MainWindow != null && !Application.Current.MainWindow.Equals(window))
			{
				window.Owner = Application.Current.MainWindow;
			}

			// Blocks until the window closes; the closing handler keeps it open until a
			// DialogResult is set, and OnboardingManager treats a null result as false.
			var result = window.ShowDialog();

			return result;
		}
	}
}
