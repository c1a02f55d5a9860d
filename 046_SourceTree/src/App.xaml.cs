using System;
using System.Configuration;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using SourceTree.UI.Native;
using SourceTree.Utils;

namespace SourceTree;

/// <inheritdoc />
public partial class App : IStyleConnector
{
	static readonly ILogger Logger = Logging.ApplicationLogging.GetLogger(typeof(App));

	/// <summary>
	/// Initializes a new instance of the <see cref="App" /> class.
	/// </summary>
	public App()
	{
		Logger.LogDebug("Starting...");

		// Handlers are attached before DPI setup and later startup work, so failures in those
		// steps are logged.
		RegisterGlobalExceptionHandling();

		if (WindowsOSHelper.GetWindowsVersion() >= WindowsOSHelper.WindowsVersion.Version81)
			// Starting with Windows 8.1, Microsoft introduced per monitor DPI scaling to improve display support
			NativeMethods.SetProcessDpiAwareness(NativeMethods.DpiAwareness.PerMonitorAware);

		SetStartupJIT();

		// No ReactiveUI platform package registers the WPF dispatcher, so ReactiveUI's main thread would be the task pool.
		ReactiveUI.RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(Dispatcher));

		// Activation is throttled so a burst of focus changes yields one call, issued 0.5 s after
		// the last Activated event and then delayed another 0.2 s, about 0.7 s after the final
		// switch. Deactivation is forwarded at once.
		Observable.FromEventPattern<EventHandler, EventArgs>(h => Activated += h, h => Activated -= h)
			.Throttle(TimeSpan.FromSeconds(.5))
			.Delay(TimeSpan.FromSeconds(.2))
			.Subscribe(e => AppRoot.Current.OnActivated(e.EventArgs));
		Observable.FromEventPattern<EventHandler, EventArgs>(h => Deactivated += h, h => Deactivated -= h)
			.Subscribe(e => AppRoot.Current.OnDeactivated(e.EventArgs));
	}

	void RegisterGlobalExceptionHandling()
	{
		AppDomain.CurrentDomain.UnhandledException += (sender, args) => CurrentDomainOnUnhandledException(args);
		System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) => TaskSchedulerOnUnobservedTaskException(args);
		Current.Dispatcher.UnhandledException += (sender, args) => AppDispatcherUnhandledException(args);
		// Both dispatcher events route to the same handler, so one dispatcher exception may be
		// logged twice.
		Current.DispatcherUnhandledException += (sender, args) => AppDispatcherUnhandledException(args);
	}

	/// <summary>
	/// Handles <see cref="AppDomain.UnhandledException"> events.
	/// </summary>
	static void CurrentDomainOnUnhandledException(UnhandledExceptionEventArgs args)
	{
		// ExceptionObject need not derive from Exception, so ex can be null and a generic message
		// is logged instead.
		var ex = args.ExceptionObject as Exception;
		var terminatingMessage = args.IsTerminating ? " The application is terminating." : string.Empty;
		var message = ex?.Message ?? "An unmanaged exception occured.";
		var logMessage = message + terminatingMessage;

		Logger.LogError(ex, logMessage);
	}

	/// <summary>
	/// Handles <see cref="TaskScheduler.UnobservedTaskException"> events.
	/// </summary>
	static void TaskSchedulerOnUnobservedTaskException(UnobservedTaskExceptionEventArgs args)
	{
		Logger.LogError(args.Exception, args.Exception.Message);

		// Suppress the exception. It's been logged. Nothing further we can do.
		args.SetObserved();
	}

	/// <summary>
	/// Handles <see cref="DispatcherUnhandledExceptionEventArgs"> events.
	/// </summary>
	static void AppDispatcherUnhandledException(DispatcherUnhandledExceptionEventArgs args)
	{
		Logger.LogError(args.Exception, args.Exception.Message);

		// We don't know if we want to kill the app. Let the framework decide.
		args.Handled = false;
	}

	static void ShowUnhandledException(DispatcherUnhandledExceptionEventArgs e)
	{
		e.Handled = true;
		string errorMessage =
			string.Format("An application error occurred.\nPlease check whether your data is correct and repeat the action. If this error occurs again there seems to be a more serious malfunction in the application, and you better close it."
			              + "\n\nError: {0}\n\nDo you want to continue?\n(if you click Yes you will continue with your work, if you click No the application will close)",
				e.Exception.Message + (e.Exception.InnerException != null
					? "\n" + e.Exception.InnerException.Message
					: null));

		// Only an explicit No leads to the close prompt; Yes and Cancel both continue, with the
		// exception already marked handled.
		if (MessageBox.Show(errorMessage, "Application Error", MessageBoxButton.YesNoCancel, MessageBoxImage.Error) == MessageBoxResult.No)
		{
			if (MessageBox.Show("WARNING: The application will close. Any changes will not be saved!\nDo you really want to close it?", "Close the application!",
				    MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{
				Current.Shutdown();
			}
		}
	}

	static void SetStartupJIT()
	{
		try
		{
			// The profile is stored beside the per-user config file, so each user keeps a separate
			// startup profile.
			var configFileLocation = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
			if (!string.IsNullOrEmpty(configFileLocation))
			{
				var folder = Path.GetDirectoryName(configFileLocation);
				ProfileOptimization.SetProfileRoot(folder);
				ProfileOptimization.StartProfile("Startup.Profile");
			}
		}
		catch (Exception ex)
		{
			// Profile optimization only speeds startup, so a failure is logged and startup
			// continues.
			Logger.LogError(ex, "Startup JIT encountered an error...");
		}
	}

	/// <inheritdoc cref="Application.OnExit" />
	/// <remarks>TypeInitializationException handler added to address S-17679: catch exception from bad XAML StaticResource Keys during teardown.</remarks>
	protected override void OnExit(ExitEventArgs e)
	{
		try
		{
			AppRoot.Current.OnExit(e);
		}
		catch (TypeInitializationException)
		{
			//AppRoot is always created by App()'s call to Logging.ApplicationLogging.GetLogger()
			// We can't handle this down there since the exception is thrown as part of
			// the target of App()'s chained constructor call.
			//That being said, if we ever create queries via AppRoot.Current prior to exiting
			//  we can expect an exception to be thrown. Even if we try and get another appRoot
			// instance.
		}

		// Runs even when AppRoot exit fails with TypeInitializationException, so normal
		// application teardown still happens.
		base.OnExit(e);
	}

	/// <inheritdoc cref="Application.OnStartup" />
	protected override async void OnStartup(StartupEventArgs e)
	{
		try
		{
			// OnStartup is async void, so any exception that escapes here would bypass the caller;
			// both catches below log and shut down instead.
			await AppRoot.Current.OnStartup(e);
		}
		catch (ReflectionTypeLoadException ex)
		{
			var sb = new StringBuilder();
			// Each loader exception is listed, with its fusion log when one is present, so a
			// missing or mismatched assembly can be identified from the log alone.
			foreach (var exSub in ex.LoaderExceptions)
			{
				sb.AppendLine(exSub.Message);
				if (exSub is FileNotFoundException exFileNotFound)
				{
					if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
					{
						sb.AppendLine("Fusion Log:");
						sb.AppendLine(exFileNotFound.FusionLog);
					}
				}

				sb.AppendLine();
			}

			var errorMessage = sb.ToString();
			Logger.LogError(ex, "Failed to Start");
			Logger.LogError(errorMessage);

			Current.Shutdown();
			return;
		}
		catch (Exception ex)
		{
			Logger.LogError(ex, "Failed to start");
			Current.Shutdown();
			return;
		}

		// Reached only when AppRoot startup completed; both failure paths return before the base
		// handler runs.
		base.OnStartup(e);
	}

	private void searchBoxClearButtonClicked(object sender, RoutedEventArgs e)
	{
		if (sender is Button)
		{
			// The clear button lives in the SearchBoxStyle template, so its visual parent TextBox
			// is the box to clear.
			var wdp = SourceTree.UI.Theme.Wpf.Utilities.SourceTreeVisualTreeHelper.GetVisualParent<TextBox>(sender);
			wdp.Text = string.Empty;
		}
	}
}
