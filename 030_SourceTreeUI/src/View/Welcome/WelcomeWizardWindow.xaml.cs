/*
 * Hosts the welcome wizard. The window stores the services it is given and passes them, with the
 * stage list, to a WelcomeWizardWindowViewModel that becomes its DataContext, while it handles the
 * window chrome itself. On load it scales its size by ScaleFactor, and it lets the user drag it by
 * the header strip. When it closes without a DialogResult, it runs the view model's cancel command
 * and stays open if that still leaves no result. Callers of ShowDialog, such as
 * WelcomeWizardManager, read the resulting DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Reactive;
using System.Windows.Media;
using SourceTree.Accounts;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Controls;
using SourceTree.Security;
using SourceTree.UI.ViewModel.Welcome;
using SourceTree.Web;
using SourceTree.Scheduler;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Utils;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Repositories;
using SourceTree.Notifications;

namespace SourceTree.UI.View.Welcome
{
	// Interaction logic for WelcomeWizardWindow.xaml
	public partial class WelcomeWizardWindow : STWindow
	{
		/// <summary>
		/// Initializes a new instance of the WelcomeWizardWindow class.
		/// </summary>
		public WelcomeWizardWindow(
			IBookmarkManager bookmarkManager,
			IInteractionsManager interactionsManager,
			IWebManager webManager,
			IDispatcher sourceTreeDispatcher,
			IConfigurationManager configurationManager,
			IAccountManager accountManager,
			IRepositoryManager repositoryManager,
			IDvcsManager dvcsManager,
			IRepoProcessFactory repoProcessFactory,
			IDownloadManager downloadManager,
			IHostManager hostManager,
			IHostUiManager hostUiManager,
			INotificationsManager notificationsManager,
			IEnumerable<IStage> stages
		)
		{
			// Every service is checked for null before it is stored; stages is passed through
			// unchecked.
			Require.ArgumentNotNull(() => interactionsManager);
			Require.ArgumentNotNull(() => webManager);
			Require.ArgumentNotNull(() => bookmarkManager);
			Require.ArgumentNotNull(() => sourceTreeDispatcher);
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
			SourceTreeDispatcher = sourceTreeDispatcher;
			ConfigurationManager = configurationManager;
			AccountManager = accountManager;
			RepositoryManager = repositoryManager;
			DvcsManager = dvcsManager;
			RepoProcessFactory = repoProcessFactory;
			DownloadManager = downloadManager;
			HostManager = hostManager;
			HostUiManager = hostUiManager;
			NotificationsManager = notificationsManager;

			// Builds the XAML-defined parts, including MainDockWindow and MainContent, which the
			// header drag handler reads later.
			InitializeComponent();

			// The view model receives the same services plus the stages; the window's public
			// properties only expose the stored references.
			DataContext = new WelcomeWizardWindowViewModel
			(
				BookmarkManager,
				interactionsManager,
				WebManager,
				SourceTreeDispatcher,
				ConfigurationManager,
				AccountManager,
				RepositoryManager,
				DvcsManager,
				RepoProcessFactory,
				DownloadManager,
				HostManager,
				HostUiManager,
				NotificationsManager,
				stages: stages
			);

			this.Loaded += Window_Loaded;
		}

		/// <summary>
		/// Multiplies the size set in XAML by ScaleFactor; for example, 800 by 600 with a factor of
		/// 1.25 becomes 1000 by 750.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.Width = this.Width * this.ScaleFactor;
			this.Height = this.Height * this.ScaleFactor;
		}

		/// <summary>
		/// Null when DataContext is not a WelcomeWizardWindowViewModel, which the closing handler
		/// checks before cancelling.
		/// </summary>
		private WelcomeWizardWindowViewModel WindowViewModel => DataContext as WelcomeWizardWindowViewModel;

		private void WelcomeWizard_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (DialogResult == null)
			{
				// Ensure "End" of process. If we get here after a close, it means the user has used the 'X' button.
				if (WindowViewModel != null)
					WindowViewModel.CancelCommand.Execute(Unit.Default).Subscribe();

				// If the cancel command did not set a dialog result, keep the window open. Otherwise we could end up
				// with a DialogResult.HasValue==true and DialogResult==null, which throws an InvalidOperationException.
				if (DialogResult == null)
					e.Cancel = true;
			}
		}

		private Point _startPoint;

		/// <summary>
		/// Starts a window drag only for a left-button press strictly inside MainDockWindow's width
		/// and above the top of MainContent, found by mapping MainContent's origin into
		/// MainDockWindow; for example, with MainContent at y=40, a press at y=20 drags and one at
		/// y=50 does not.
		/// </summary>
		private void HeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArgs)
		{
			if (eventArgs.LeftButton == MouseButtonState.Pressed)
			{
				_startPoint = eventArgs.GetPosition(MainDockWindow);
				Point ptWpf = MainContent.TransformToAncestor(MainDockWindow).Transform(new Point(0, 0));

				if (_startPoint.X > 0.0
				    && _startPoint.X < MainDockWindow.ActualWidth
				    && _startPoint.Y > 0.0
				    && _startPoint.Y < ptWpf.Y
				) // we are including window resize area
				{
					// DragMove throws unless the left button is down, which the outer check
					// ensures; mouse capture on MainDockWindow is dropped before the move starts.
					MainDockWindow.ReleaseMouseCapture();
					DragMove();
				}
			}
		}

		public IBookmarkManager BookmarkManager { get; }
		public IInteractionsManager InteractionsManager { get; }
		public IWebManager WebManager { get; }
		public IDispatcher SourceTreeDispatcher { get; }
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
