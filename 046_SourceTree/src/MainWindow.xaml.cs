/*
 * Runs the main application window. The constructor checks and stores each injected service,
 * builds a MainWindowViewModel from them, and binds the caption commands and the sidebar's routed
 * commands to that view model's commands. On Loaded, the window restores its saved position, size
 * and state from application settings and tags itself with an app user model ID. On closing, it
 * writes the position, DPI-independent size, state and screen name back to settings. The first
 * content render runs the startup tasks once, and only after that does a DPI change refresh the
 * selected repository tab.
 */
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
using SourceTree.Notifications;

namespace SourceTree
{
	/// <summary>
	///     Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : PerMonitorDpiWindow
	{
		/// <summary>
		/// Set by the first OnContentRendered call, so the startup tasks and the DPIChanged
		/// subscription happen only once even though content can render again later.
		/// </summary>
		private bool _startupDone = false;
		/// <summary>
		/// Cache for AppUserModelID; it stays null until the property is first read.
		/// </summary>
		private string _appUserModelID;
		private bool _isDraggingMaxTitlebar = false;

		public IAccountManager AccountManager { get; private set; }
		public IConfigurationManager ConfigurationManager { get; private set; }
		public ICustomActionsManager CustomActionsManager { get; private set; }
		public IDispatcher SourceTreeDispatcher { get; private set; }
		public IFailureHandler FailureHandler { get; private set; }
		public ITraceManager TraceManager { get; private set; }
		public IDvcsManager DvcsManager { get; private set; }
		public IInstanceManager InstanceManager { get; private set; }
		public IRepositoryManager RepositoryManager { get; private set; }
		public ISchedulerManager SchedulerManager { get; private set; }
		public IWebManager WebManager { get; private set; }
		public IRepositoryMonitorManager RepositoryMonitorManager { get; private set; }
		public ISshKeyManager SshKeyManager { get; private set; }
		public INotificationsManager NotificationsManager { get; }
		public IBookmarkManager BookmarkManager { get; }

		public IPreferencesManager PreferencesManager { get; }
		public IRepoProcessFactory RepoProcessFactory { get; }

		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

		public IApplicationManager ApplicationManager { get; private set; }

		public MainWindow(IRepositoryTabContainerViewModel repositoryTabContainerViewModel, ICustomActionsManager customActionsManager, IRepositoryManager repositoryManager,
			ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager,
			IConfigurationManager configurationManager, IInstanceManager instanceManager, ISchedulerManager schedulerManager, IWebManager webManager,
			IRepositoryMonitorManager repositoryMonitorManager, IApplicationManager applicationManager, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager,
			IBookmarkManager bookmarkManager, IPreferencesManager preferencesManager, IRepoProcessFactory repoProcessFactory)
		{
			// Each dependency is checked before it is stored, so a null argument stops
			// construction before InitializeComponent runs or any view model exists.
			Require.ArgumentNotNull(() => customActionsManager);
			this.CustomActionsManager = customActionsManager;
			Require.ArgumentNotNull(() => schedulerManager);
			this.SchedulerManager = schedulerManager;
			Require.ArgumentNotNull(() => repositoryManager);
			this.RepositoryManager = repositoryManager;
			Require.ArgumentNotNull(() => traceManager);
			this.TraceManager = traceManager;
			Require.ArgumentNotNull(() => dispatcher);
			this.SourceTreeDispatcher = dispatcher;
			Require.ArgumentNotNull(() => accountManager);
			this.AccountManager = accountManager;
			Require.ArgumentNotNull(() => failureHandler);
			this.FailureHandler = failureHandler;
			Require.ArgumentNotNull(() => dvcsManager);
			this.DvcsManager = dvcsManager;
			Require.ArgumentNotNull(() => configurationManager);
			this.ConfigurationManager = configurationManager;
			Require.ArgumentNotNull(() => instanceManager);
			this.InstanceManager = instanceManager;
			Require.ArgumentNotNull(() => webManager);
			this.WebManager = webManager;
			Require.ArgumentNotNull(() => repositoryMonitorManager);
			this.RepositoryMonitorManager = repositoryMonitorManager;
			Require.ArgumentNotNull(() => repositoryTabContainerViewModel);
			this.RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
			Require.ArgumentNotNull(() => applicationManager);
			this.ApplicationManager = applicationManager;
			Require.ArgumentNotNull(() => sshKeyManager);
			this.SshKeyManager = sshKeyManager;
			Require.ArgumentNotNull(() => notificationsManager);
			this.NotificationsManager = notificationsManager;
			Require.ArgumentNotNull(() => bookmarkManager);
			this.BookmarkManager = bookmarkManager;
			Require.ArgumentNotNull(() => preferencesManager);
			this.PreferencesManager = preferencesManager;
			Require.ArgumentNotNull(() => repoProcessFactory);
			this.RepoProcessFactory = repoProcessFactory;

			// This must run before the handlers below, because BookmarksSidebar and the other
			// named elements come into existence here.
			this.InitializeComponent();
			// Before the view model is set, so the sidebar's first pin state already lays out the tab panel.
			this.BookmarksSidebar.OnPinned += BookmarksSidebar_OnPinned;
			this.BookmarksSidebar.OnUnpinned += BookmarksSidebar_OnUnpinned;

			// The view model receives the same instances held in the properties above, so the
			// window and the view model share one set of services.
			this.DataContext = new MainWindowViewModel(this.RepositoryTabContainerViewModel, this.CustomActionsManager, this.RepositoryManager, this.TraceManager, this.SourceTreeDispatcher, this.AccountManager,
				this.FailureHandler, this.DvcsManager, this.ConfigurationManager, this.InstanceManager, this.SchedulerManager, this.WebManager, this.RepositoryMonitorManager,
				this.SshKeyManager, this.NotificationsManager, this.PreferencesManager, this.RepoProcessFactory, this.BookmarkManager);

			// Close is always allowed; minimize is allowed unless ResizeMode is NoResize, so a
			// CanMinimize window can minimize but cannot maximize or restore.
			this.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (t, e) => SystemCommands.CloseWindow(this)));

			// Maximize and restore are enabled only for CanResize or CanResizeWithGrip.
			this.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, (t, e) =>
			{
				SystemCommands.MaximizeWindow(this);
			}, (s, e) => e.CanExecute = this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip));

			this.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, (t, e) => SystemCommands.MinimizeWindow(this), (s, e) => e.CanExecute = this.ResizeMode != ResizeMode.NoResize));

			this.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, (t, e) =>
			{
				SystemCommands.RestoreWindow(this);
			}, (s, e) => e.CanExecute = this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip));

			// The sidebar's menus raise these on the focused element (or the menu item); they bubble up to
			// the window and run on the selected tab through the toolbar's commands.
			var viewModel = (MainWindowViewModel)this.DataContext;
			// Each pair forwards both Execute and CanExecute, with the routed event's parameter,
			// to the matching view-model command. The deconstructed command is a fresh variable on
			// each iteration, so every lambda keeps its own command.
			foreach (var (routed, command) in new (RoutedCommand, ICommand)[] { (RoutedCommands.CommitAllCommand, viewModel.CommitAllCommand),
				(RoutedCommands.DiscardCommand, viewModel.DiscardCommand), (RoutedCommands.BranchCommand, viewModel.BranchCommand), (RoutedCommands.TagCommand, viewModel.TagCommand),
				(RoutedCommands.RepoSettingsCommand, viewModel.RepoSettingsCommand), (RoutedCommands.AddSubmoduleCommand, viewModel.AddSubmoduleCommand),
				(RoutedCommands.AddLinkSubtreeCommand, viewModel.AddLinkSubtreeCommand) })
				this.CommandBindings.Add(new CommandBinding(routed, (s, e) => command.Execute(e.Parameter), (s, e) => e.CanExecute = command.CanExecute(e.Parameter)));

			this.ClearTypeHack = true;
			// StateChanged keeps the caption buttons and the resize borders in step with whether
			// the window is maximized.
			this.StateChanged += MainWindow_StateChanged;
			this.Loaded += MainWindow_Loaded;
		}

		/// <summary>
		/// 	this is fired when the main window has been moved between monitors
		/// </summary>
		/// <param name="dpi"> the new monitors dpi</param>
		/// <param name="sender"> sender of the event this window </param>
		private void MainWindow_DPIChanged(double dpi, PerMonitorDpiWindow sender)
		{
			// When no repository tab is selected, there is nothing to refresh and the DPI change
			// is ignored.
			if (this.RepositoryTabContainerViewModel.SelectedRepoTabViewModel != null)
			{
				// Refresh layout on the selected tab. For example, line length of Workspace Diff
				// will be recalculated and fit the new DPI.
				//
				this.RepositoryTabContainerViewModel.SelectedRepoTabViewModel.Refresh(false);
			}
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// A class handler with handledEventsToo set to true catches the Opened event of every
			// ContextMenu in the application, even menus whose Opened event was already handled.
			// Each menu can then be scaled in ContextMenuOpened.
			EventManager.RegisterClassHandler(typeof(System.Windows.Controls.ContextMenu), System.Windows.Controls.ContextMenu.OpenedEvent, new RoutedEventHandler(ContextMenuOpened), true);

			//set up main window position
			this.RestoreWindowState();
			// This runs on Loaded, after the window has a native handle that the shell property
			// can be set on.
			this.SetAppID();
		}

		private void BookmarksSidebar_OnUnpinned(object sender, EventArgs e)
		{
			// When unpinned, a faint shadow shows and the tab panel spans three grid columns.
			this.FakeShadow.Opacity = 0.07;
			Grid.SetColumnSpan(this.RepoTabPanel, 3);
		}

		private void BookmarksSidebar_OnPinned(object sender, EventArgs e)
		{
			// When pinned, the shadow is hidden and the tab panel shrinks back to one column.
			this.FakeShadow.Opacity = 0;
			Grid.SetColumnSpan(this.RepoTabPanel, 1);
		}

		private void SetAppID()
		{
			// The property key is built from the app-user-model format GUID and property ID; its
			// value comes from the AppUserModelID property.
			Microsoft.WindowsAPICodePack.Shell.PropertySystem.PropertyKey appUserModelID = new Microsoft.WindowsAPICodePack.Shell.PropertySystem.PropertyKey(
                new Guid(NativeMethods.APPUSERMODEL_FORMAT_ID), NativeMethods.APPUSERMODEL_PROP_ID);

			WindowProperties.SetWindowProperty(this, appUserModelID, this.AppUserModelID);
		}

		public string AppUserModelID
		{
			get
			{
				// The first read fetches the configured setting, falling back to the default, and
				// later reads return the cache. If the setting comes back null, it is fetched
				// again on the next read.
				if (this._appUserModelID == null)
				{
					this._appUserModelID = this.ConfigurationManager.GetSettingValue<string>(NativeMethods.APPUSERMODEL_NAME_ID_SETTINGNAME, NativeMethods.DEFAULT_APPUSERMODELID);
				}
				return this._appUserModelID;
			}
		}

		/// <summary>
		/// Closes every tab through Dragablz's close command, in header order, and then empties the
		/// bookmark collection.
		/// </summary>
		private void ResetAllUI()
		{
			// Remove Tabs
			foreach (DragablzItem item in this.RepoTabPanel.RepoTabMain.GetOrderedHeaders())
			{
				// Will get CloseItemCommand as TabablzControl is the ancestor
				TabablzControl.CloseItemCommand.Execute(null, item);
			}

			// Remove Bookmarks
			this.BookmarkManager.Bookmarks.Clear();
		}

		private void ContextMenuOpened(object sender, RoutedEventArgs e)
		{
			// The sender is the menu that raised Opened; senders that are not a Visual are
			// skipped.
			Visual visual = sender as Visual;
			if (visual != null)
			{
				// get the enclosing window of the menu
				var window = GeneralHelper.GetCurrentWindow();

				// get the scale factor from visual
				var scaleFactor = this.GetScaleFactorFromVisual(visual);

				// if not 1.0 (100%) then apply a scale transform
				if (scaleFactor != 1.0)
				{
					// For example, a scale factor of 1.5 gives ScaleTransform(1.5, 1.5), so the
					// menu lays out at 150%.
					visual.SetValue(FrameworkElement.LayoutTransformProperty, new ScaleTransform(scaleFactor, scaleFactor));
				}
				else
				{
					// At 1.0 the transform is cleared, so a menu reopened on a 100% monitor does
					// not keep an earlier scale.
					visual.SetValue(FrameworkElement.LayoutTransformProperty, null);
				}
			}
		}

		/// <summary>
		///  Handle StateChanged event to toggle the caption buttons and the resize borders.
		/// </summary>
		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			// Minimized and Normal both land here. In those states the Restore button is hidden
			// and the edge rectangles take mouse input, so the window can be resized.
			if (WindowState != WindowState.Maximized)
			{
				Maximize.Visibility = Visibility.Visible;
				Restore.Visibility = Visibility.Collapsed;

				ResizeRectTop.IsHitTestVisible = true;
				ResizeRectBottomLeft.IsHitTestVisible = true;
				ResizeRectBottomRight.IsHitTestVisible = true;
				ResizeRectLeft.IsHitTestVisible = true;
				ResizeRectRight.IsHitTestVisible = true;
				ResizeRectBottom.IsHitTestVisible = true;
			}
			else if (WindowState == WindowState.Maximized)
			{
				// When maximized, the edge rectangles ignore hit testing, so dragging the screen
				// edges cannot resize the window.
				Maximize.Visibility = Visibility.Collapsed;
				Restore.Visibility = Visibility.Visible;

				ResizeRectTop.IsHitTestVisible = false;
				ResizeRectBottomLeft.IsHitTestVisible = false;
				ResizeRectBottomRight.IsHitTestVisible = false;
				ResizeRectLeft.IsHitTestVisible = false;
				ResizeRectRight.IsHitTestVisible = false;
				ResizeRectBottom.IsHitTestVisible = false;
			}
		}

		private void MainWindow_OnClosed(object sender, EventArgs e)
		{
			// Closing this window ends the whole application, whatever other windows are open.
			Application.Current.Shutdown();
		}

		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);

			if (!this._startupDone)
			{
				AppRoot.Current.DoStartupTasksAfterFirstWindowDisplayed();
				this._startupDone = true;

				// The DPI handler is attached only after the first render, so a DPI change during
				// startup does not refresh a tab that is not yet laid out.
				this.DPIChanged += this.MainWindow_DPIChanged; // present from here since we do not want to refresh until
															   // this item is fully rendered.
			}
		}

		private void RestoreWindowState()
		{
			System.Drawing.Rectangle windowRectangle = new System.Drawing.Rectangle();

			SourceTree.Properties.Settings settings = SourceTree.Properties.Settings.Default;

			// Fix/validate nonsense size savings, which can happen if we try to restore to NaN or negative values or zero.
			if (double.IsNaN(settings.MainWindowWidth) || double.IsNaN(settings.MainWindowHeight))
			{
				settings.MainWindowWidth = this.MinWidth;
				settings.MainWindowHeight = this.MinHeight;
			}

			if (double.IsNaN(settings.MainWindowLeft) || double.IsNaN(settings.MainWindowTop))
			{
				settings.MainWindowLeft = 0;
				settings.MainWindowTop = 0;
			}

			// The casts truncate, so a saved Left of 100.7 becomes 100 for the visibility test.
			windowRectangle.X = (int)settings.MainWindowLeft;
			windowRectangle.Y = (int)settings.MainWindowTop;

            //sometimes on first startup the initial dpi is different to the detected target dpi
            windowRectangle.Width = (int)(settings.MainWindowWidth * this.ScaleFactor);
            // Sizes are stored divided by ScaleFactor on closing and are multiplied back here. For
            // example, a saved width of 800 at scale 1.25 checks a 1000-pixel-wide rectangle.
            windowRectangle.Height = (int)(settings.MainWindowHeight * this.ScaleFactor);

			// If the window would be off every screen, it is moved to the primary working area's
			// origin and clamped to that area's size, and the corrected values are saved at once.
			if (!GeneralHelper.IsVisibleOnAnyScreen(this, windowRectangle))
			{
				System.Drawing.Rectangle primaryScreenSize = WinForms.Screen.PrimaryScreen.WorkingArea;
				settings.MainWindowLeft = primaryScreenSize.X;
				settings.MainWindowTop = primaryScreenSize.Y;
				settings.MainWindowWidth = Math.Min(settings.MainWindowWidth, primaryScreenSize.Width);
				settings.MainWindowHeight = Math.Min(settings.MainWindowHeight, primaryScreenSize.Height);
				settings.Save();
			}

			// Left and Top are applied before any maximize, so the window maximizes from the saved
			// position.
			this.Left = settings.MainWindowLeft;
			this.Top = settings.MainWindowTop;
			// The saved state is compared with enum names. Any other value, such as Minimized or
			// an empty string, sets only the position and leaves the size at its XAML default.
			if (WindowState.Normal.ToString().Equals(settings.MainWindowState))
			{
				// The size is clamped to the minimums. For example, a saved width of 300 with a
				// MinWidth of 600 opens at 600.
				this.Width = Math.Max(this.MinWidth, settings.MainWindowWidth);
				this.Height = Math.Max(this.MinHeight, settings.MainWindowHeight);
			}
			else if (WindowState.Maximized.ToString().Equals(settings.MainWindowState))
			{
				if (!String.IsNullOrEmpty(settings.MainWindowScreenDeviceName))
				{
					var screenBounds = GeneralHelper.GetScreenBoundsByDeviceName(settings.MainWindowScreenDeviceName);
					if (screenBounds.Width > 1 && screenBounds.Height > 1)
					{
						// display existed
					}
				}
				// The saved Width and Height are not applied in this branch, so restoring down
				// from maximized falls back to the XAML size.
				this.WindowState = WindowState.Maximized;

				// Fix the maximized state so the window does not hang off the edge.
				this.AdjustBorderForMaximized();
			}
		}

		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			SourceTree.Properties.Settings settings = SourceTree.Properties.Settings.Default;

			settings.MainWindowLeft = this.Left;
			settings.MainWindowTop = this.Top;

			// Dividing by ScaleFactor stores a DPI-independent size, which RestoreWindowState
			// multiplies back.
			settings.MainWindowWidth = this.Width / this.ScaleFactor;
			settings.MainWindowHeight = this.Height / this.ScaleFactor;

			settings.MainWindowState = this.WindowState.ToString();

			// A screen device name is recorded only on multi-monitor setups. Otherwise the empty
			// string stored here makes the restore path's IsNullOrEmpty check skip the screen
			// lookup.
			if (GeneralHelper.IsMultiMonitorSetup())
				settings.MainWindowScreenDeviceName = GeneralHelper.GetScreenDeviceName(this);
			else
				settings.MainWindowScreenDeviceName = string.Empty;
			settings.Save();
		}

		private void RepoTabPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// The preview event tunnels down before child controls see the press, so a click
			// anywhere in the tab panel asks the sidebar to hide.
			this.BookmarksSidebar.HideSidebarOnLostFocus();
		}
	}
}
