/*
 * Serves as the single root object of a WPF version-control desktop app. The constructor repairs
 * or merges the per-user settings files and sets process-wide networking and tracing. OnStartup
 * then composes the imported managers through MEF, enforces a single running instance, runs
 * onboarding, applies a theme and builds the main window from those managers. ProcessArguments
 * parses command-line arguments and custom URL links: the first instance acts on them directly,
 * while a later instance forwards them as a string command list to
 * SingleInstanceOnSingleInstanceCalled in the running instance and then shuts itself down.
 * Activation events resume or pause the in-focus processes, and external clone URLs pass
 * IsAllowedExternalCloneScheme before any clone or checkout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using SourceTree.Accounts;
using SourceTree.Applications;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Interfaces.DiffMergeTools;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Onboarding;
using SourceTree.Preferences;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.UI.Theme.Wpf.Theme;
using SourceTree.Utils;
using SourceTree.View;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Repositories;
using SourceTree.Web;
using KnownFolder = Microsoft.WindowsAPICodePack.Shell.KnownFolder;
using TaskDialogInterop;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Sourcetree.Installer.Squirrel.Utils;
using SourceTree.Analytics;
using SourceTree.View.Process;
using SourceTree.Host.Bitbucket;
using SourceTree.Api.Account;
using SourceTree.Exceptions;
using System.Configuration;
using System.Interfaces;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Api.Host;
using Sourcetree.Composition.VSMef.Net471;
using SourceTree.Composition;
using System.Preferences;
using SourceTree.ViewModel.UrlActions;
using SourceTree.View.UrlActions;
using System.ComponentModel.Design;

namespace SourceTree
{
    /// <summary>
    /// A singleton reached through Current. MEF fills the [Import] properties during Compose in
    /// OnStartup and then calls OnImportsSatisfied. Any member that reads an imported manager
    /// therefore has to run after composition, and the constructor must not touch one.
    /// </summary>
    public sealed class AppRoot : IPartImportsSatisfiedNotification
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof (AppRoot));

		/// <summary>
		/// Created when the type is first used. The constructor, including the settings repair in
		/// CheckSettings, therefore runs before any import exists, and Dispatcher and the managers
		/// are still null at that point.
		/// </summary>
		public static AppRoot Current { get; } = new AppRoot();

        /// <summary>
        /// Set only by a secondary instance that has handed its request to the running one. OnExit
        /// then skips saving bookmarks, open tabs and settings, so this short-lived process does
        /// not overwrite the running instance's newer state.
        /// </summary>
        private bool _disableShutdownSave;
	    /// <summary>
	    /// Cleared by Activate and set by OnDeactivated, so it mirrors whether the app currently
	    /// has focus.
	    /// </summary>
	    private bool _isSuspended;
	    /// <summary>
	    /// Set only after the main window is shown and DoWindowStartupTasks has finished.
	    /// OnActivated checks it, so activations raised during startup do not close tabs or restart
	    /// in-focus processes early.
	    /// </summary>
	    private bool _hasShownMainWindow = false;
	    /// <summary>
	    /// Set by ShutdownImmediately. OnStartup checks it after onboarding, so a shutdown
	    /// requested there stops the main window from being built even though Application.Shutdown
	    /// has already returned.
	    /// </summary>
	    private bool _terminating;

        public Utils.UpdateHelper _updateHelper;
        /// <summary>
        /// Created in the constructor, but composition itself is deferred to OnStartup, where
        /// Compose fills this object's imports.
        /// </summary>
        private ICompositionManager _compositionManager;
	    


        /// <summary>
        /// An external clone URL must start with one of these prefixes, compared case-insensitively
        /// after trimming. The scp-like "git@host:repo" form carries no URI scheme, so it is
        /// matched here as a plain prefix.
        /// </summary>
        private static readonly string[] AllowedCloneSchemes =
            {"https://", "http://", "git://", "ssh://", "git@"};

        public static readonly string InstallerAdvancedInstaller =
            "AdvancedInstaller";

        public static readonly string InstallerSquirrelWindows =
            "Squirrel.Windows";


        /// <summary>
        /// The order matters. Settings are checked first, then network and trace settings that
        /// apply to the whole process, and last the composition manager that OnStartup later uses.
        /// </summary>
        public AppRoot()
		{
			Logger.LogDebug("Start AppRoot");

            // Runs before Properties.Settings.Default is first read just below, so a corrupt
            // user.config can be deleted, or an older roaming one merged, before any setting value
            // is loaded.
            CheckSettings();

			if (Properties.Settings.Default.AllowUncertifiedSSLRequests)
			{
				ServicePointManager.ServerCertificateValidationCallback +=
					(
						object sender,
						X509Certificate certificate,
						X509Chain chain,
						SslPolicyErrors sslPolicyErrors
					) => true;
			}

			// Lets the operating system choose the TLS protocol versions for every
			// ServicePointManager-based request made in this process.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            // With AutoFlush on, each Trace write reaches the logging listener at once instead of
            // waiting for an explicit Flush.
            Trace.AutoFlush = true;
            Trace.Listeners.Add(LogHelper.GetLoggingTraceListener());
            MsftExtLoggingHelper.MirrorSlf4NetConfiguration();

            // Only constructs the manager. Nothing is composed until OnStartup awaits
            // Compose(this).
            _compositionManager = new VSMefCompositionManager();
        }

        /// <summary>
        /// Checks the user settings.
        /// </summary>
        private void CheckSettings()
        {
            // Only ConfigurationErrorsException is caught. It is raised when a config file cannot
            // be parsed, and the handler tries to find out which file was at fault.
            try
            {
                // PerUserRoamingAndLocal resolves to the local user.config path and PerUserRoaming
                // to the roaming one. Only their FilePath values are used; the merge below works
                // on the raw XML.
                var settings = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var settings0 = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);

                // NOTE: If the settings have been upgraded already this will fail, so we need to
                // check that there's a local user.config AND a pre-versioned roaming user.config
                if (File.Exists(settings.FilePath) && File.Exists(settings0.FilePath))
                {
                    // We want to copy the settings from the new settings location to the
                    // unversioned settings file, but not ovewrite any new settings. If we just
                    // copy/overwrite the file, settings added in the installed version will be
                    // lost. Instead we need to copy the settings that don't exist already.

                    // First work out the elements that don't already exist by comparing the
                    // element names (Technically should compare element + all attributes, but
                    // this cuts it down quite a bit).
                    var deltaElementComparer = new ConfigurationElementComparer();
                    // Both files are parsed as plain XML rather than read through the
                    // configuration API, so their setting elements can be compared and copied one
                    // by one.
                    var newSettings = XDocument.Load(settings.FilePath);
                    var oldSettings = XDocument.Load(settings0.FilePath);

                    // Except yields each setting element of the new file whose name attribute
                    // matches none in the old file. For example, new {A,B,C} against old {A,B}
                    // leaves only C, so old values are never replaced. An element with no name
                    // attribute never compares equal, so it is always carried over. The query is
                    // lazy and runs when Add enumerates it.
                    var newSettingsDelta =
                        newSettings
                            .XPathSelectElements("/configuration/userSettings/SourceTree.Properties.Settings/*")
                            .Except(oldSettings.XPathSelectElements(
                                    "/configuration/userSettings/SourceTree.Properties.Settings/*"),
                                deltaElementComparer);

                    // The "[1]" picks the first settings section of the old file. The missing
                    // elements are appended there, and the file is saved back to its own path.
                    oldSettings.XPathSelectElement("/configuration/userSettings/SourceTree.Properties.Settings[1]")
                        .Add(newSettingsDelta);
                    oldSettings.Save(settings0.FilePath);
                }

                Logger.LogDebug("user.config stored in [{0}]", settings.FilePath);
            }
            catch (ConfigurationErrorsException ex)
            {
                // The faulty file's path comes from the exception itself or, failing that, from a
                // nested ConfigurationErrorsException. With neither, or with a path that no longer
                // exists, startup simply continues without a prompt.
                string configFile = "";

                if (!string.IsNullOrEmpty(ex.Filename))
                {
                    configFile = ex.Filename;
                }
                else if (ex.InnerException is ConfigurationErrorsException
                         && !string.IsNullOrEmpty(((ConfigurationErrorsException) ex.InnerException).Filename))
                {
                    configFile = ((ConfigurationErrorsException) ex.InnerException).Filename;
                }

                if (string.IsNullOrEmpty(configFile))
                {
                    // Nothing more to do - Unsure what config file is causing the problem - just let 'er rip...
                    return;
                }
                if (!FileHelper.FileExists(configFile))
                {
                    // Nothing more to do - It's not the configuration file we've got a problem with...
                    return;
                }

                // The dialog offers two command buttons, and index 0 is the automatic fix. Any
                // other outcome, including closing the dialog without picking a command, goes to
                // the else branch and shuts the app down.
                var result = DialogHelper.ShowMessageBoxWithCommandButtonsFooter(Localisation.Labels.CorruptConfigLabel,
                    Localisation.Messages.CorruptConfigMainMsg, Localisation.Messages.CorruptConfigMsg, configFile, new[]
                    {
                        Localisation.Labels.CorruptConfigFixAutoLabel, Localisation.Labels.CorruptConfigFixManualLabel
                    },
                    VistaTaskDialogIcon.Error);

                if (result.CommandButtonResult.HasValue && result.CommandButtonResult.Value == 0)
                {
                    try
                    {
                        // Normal attributes clear read-only so the delete is not refused. The
                        // watcher is created before the delete, so a deletion that completes after
                        // DeleteFile returns can still be waited for.
                        File.SetAttributes(configFile, FileAttributes.Normal);
                        var fileInfo = new FileInfo(configFile);
                        var fileSystemWatcher = new FileSystemWatcher(fileInfo.Directory.FullName, fileInfo.Name);
                        FileHelper.DeleteFile(configFile);

                        // If the file still exists right after DeleteFile, this thread blocks in
                        // WaitForChanged until the watcher reports the Deleted event. No timeout
                        // is given. After that the welcome and first-launch settings are reset and
                        // saved, so the regenerated file does not bring those screens back.
                        if (FileHelper.FileExists(configFile))
                        {
                            fileSystemWatcher.WaitForChanged(WatcherChangeTypes.Deleted);
                            fileSystemWatcher.Dispose();

                            // Reset Settings... a lot
                            // hope EULA won't be shown repeatedly again...
                            Properties.Settings.Default.AgreedToEULA = true;
                            Properties.Settings.Default.ShowWelcome = false;
                            Properties.Settings.Default.FirstLaunch = false;
                            Properties.Settings.Default.FirstLaunchSinceHgAdded = false;
                            Properties.Settings.Default.AgreedToEULAVersion = 20151231;
                            Properties.Settings.Default.Save();
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception during the automatic fix shows the file's path so the user
                        // can remove it by hand, logs the message and exits. This runs inside the
                        // constructor, before Dispatcher is imported, so ShutdownImmediately takes
                        // its null-Dispatcher path.
                        MessageBox.Show(string.Format(Localisation.Messages.CorruptConfigDeleteFail, configFile),
                            Localisation.Labels.CorruptConfigLabel, MessageBoxButton.OK, MessageBoxImage.Error);
                        Logger.LogError("Unable to fix corrupted config: " + e.Message);
                        ShutdownImmediately();
                    }
                }
                else
                {
                    ShutdownImmediately();
                }
            }
        }



        #region Property Imports

		/// <summary>
		/// A required import. The tab container is handed to the main window and used for every
		/// open, clone and commit request in this class.
		/// </summary>
		[Import]
		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

		/// <summary>
		/// AllowDefault lets composition succeed without an updater. UpgradeUserConfig then only
		/// logs that there is nothing to do.
		/// </summary>
		[Import(AllowDefault = true)]
		public Sourcetree.Installation.IApplicationUpdater ApplicationUpdater { get; private set; }

        #endregion

        #region Activation and Deactivation

        public event EventHandler<EventArgs> CustomActionsUpdated;

        /// <summary>
        /// Ignored until the main window has been shown and onboarding has completed. After that,
        /// each activation of the app runs Activate.
        /// </summary>
        public void OnActivated(EventArgs e)
        {
            if (!_hasShownMainWindow || !OnboardingManager.Completed) return;

            Activate();
        }

        /// <summary>
        /// Resumes work when the app regains focus. It sends the post-registration notifications,
        /// closes tabs whose repository path is no longer valid, and then starts every in-focus
        /// process again.
        /// </summary>
        internal void Activate()
        {
            _isSuspended = false;

            OnboardingManager.TriggerPostRegistrationNotifications();

            var repositoryManager = RepositoryManager;
            if (repositoryManager != null)
            {
                // Null repositories are skipped, and the selected tab's repository is ordered
                // first so it is checked before the rest. ToList takes a snapshot, so closing tabs
                // does not disturb the enumeration. Each close runs through Dispatcher.Invoke on
                // the UI thread.
                IEnumerable<Repository> allRepositories = repositoryManager.GetAllRepositories();
                if (allRepositories != null)
                    allRepositories
                        .Where(repo => repo != null)
                        //active tab first
                        .OrderByDescending(repo => RepositoryTabContainerViewModel.SelectedRepository == repo)
                        .ToList()
                        //remove tabs of non local repos
                        .ForEach(repo =>
                        {
                            if (!repo.IsPathValid)
                            {
                                Dispatcher.Invoke( ()=>
                                {
                                    RepositoryTabContainerViewModel?.CloseTabForPath(repo.Path);
                                } );
                            }
                        });
            }

            // The import list is copied to a local and null-checked. Each Start is launched from
            // an async lambda inside ForEach, so the starts overlap, and Activate returns before
            // any of them finishes.
            var inFocusProcesses = InFocusProcesses;
            if (inFocusProcesses == null) return;

            inFocusProcesses.ToList().ForEach(async p => await p.Start());
        }

        /// <summary>
        /// Marks the app suspended and pauses every in-focus process. As in Activate, the async
        /// lambdas are not awaited, so OnDeactivated returns before the pauses complete.
        /// </summary>
        public void OnDeactivated(EventArgs e)
        {
            _isSuspended = true;

            var inFocusProcesses = InFocusProcesses;
            if (inFocusProcesses == null) return;

            inFocusProcesses.ToList().ForEach(async p => await p.Pause());
        }

        #endregion

        #region Startup and Shutdown

        /// <summary>
        /// The order is fixed. Composition comes first, then crash reporting, the config upgrade,
        /// preflight checks, browser emulation, the single-instance check, onboarding, the theme
        /// and finally the main window. Each later step reads imports that Compose set.
        /// </summary>
        public async Task OnStartup(StartupEventArgs e)
        {
            // Compose fills every [Import] property. Without them nothing else can run, so a
            // failed composition exits with code -1.
            bool composed = await _compositionManager.Compose(this);

            if (!composed)
            {
                ShutdownImmediately(-1);
                return;
            }

            // Crash reporting is optional. When present, it is initialised with the entry
            // assembly's name and version, falling back to a fixed name and version 0.0 when there
            // is no entry assembly. It is then hooked to both the AppDomain and the WPF dispatcher
            // unhandled-exception events.
            if (CrashAnalyticsService != null)
            {
                var app = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
                CrashAnalyticsService.Initialize(app?.Name ?? "SourceTree", app?.Version ?? new Version());
                AppDomain.CurrentDomain.UnhandledException += CrashAnalyticsService.UnhandledExceptionHandler;
                Application.Current.DispatcherUnhandledException += CrashAnalyticsService.DispatcherUnhandledExceptionHandler;
            }

            // Can't just upgrade settings at ApplicationUpdate-time...
            UpgradeUserConfig();

            // Preflight checks run only when commit spell-checking is enabled. A failed check is
            // logged and startup goes on.
            if (Properties.Settings.Default.SpellCheckCommits)
            {
                if (!RunPreFlightChecks())
                {
                    Logger.LogError("Preflight checks failed! Continuing to run SourceTree");
                }
            }

            RegisterBrowserEmulationMode();

            #region check for new instance

            // deals with single instancing
            if (InstanceManager.StartNewInstance)
            {
                // we are a new instance so setup the instance catcher
                InstanceManager.InitializeInstance(SingleInstanceOnSingleInstanceCalled);
            }
            else
            {
                // A secondary instance hands its arguments to the running one. ActivateInstance
                // with no arguments is used only when ProcessArguments reports that nothing was
                // acted on. In both cases this process then exits, without saving settings.
                if (!ProcessArguments(false))
                {
                    InstanceManager.ActivateInstance();
                }

                // make sure we don't save settings
                _disableShutdownSave = true;

                // we aren't going to start a new instance so bale out now
                ShutdownImmediately();
                return;
            }

            #endregion

            // Onboarding can end in ShutdownImmediately, which sets _terminating. The check that
            // follows returns before any window is created.
            OnboardIfRequired();

            if (_terminating)
            {
                Logger.LogDebug("Terminating instance");
                return;
            }

            // The theme is applied before MainWindow is constructed, so the window picks up the
            // chosen theme's resources when it is built.
            SetTheme();

            // The main window receives the imported managers through its constructor rather than
            // reading them from AppRoot.
            Application.Current.MainWindow = new MainWindow(
                    RepositoryTabContainerViewModel,
                    CustomActionsManager,
                    RepositoryManager,
                    TraceManager,
                    Dispatcher,
                    AccountManager,
                    FailureHandler,
                    DvcsManager,
                    ConfigurationManager,
                    InstanceManager,
                    SchedulerManager,
                    WebManager,
                    RepositoryMonitorManager,
                    ApplicationManager,
                    SshKeyManager,
                    NotificationsManager,
                    BookmarkManager,
                    PreferencesManager,
                    RepoProcessFactory
                );

            Application.Current.MainWindow.Show();
            // Startup tasks run after Show, so the modal analytics dialog they may open can use
            // the main window as its owner. The flag is set only after them, so OnActivated
            // ignores activations raised during this sequence.
            DoWindowStartupTasks();
            _hasShownMainWindow = true;

            // Starts the recurring sweep five minutes after startup. Passing false makes each run
            // schedule the next one.
            Dispatcher.InvokeDelayedAction(TimeSpan.FromMinutes(5), () => KillOrphanedGitProcesses(false));
        }

        /// <summary>
        /// The themes the setting "Theme" can name (the General preferences page offers them).
        /// </summary>
        public static List<AbstractTheme> AvailableThemes => new List<AbstractTheme>()
        {
            new BaseTheme(),
            new DarkTheme()
        };

        /// <summary>
        /// High-contrast mode always wins over the "Theme" setting. Otherwise the setting, which
        /// defaults to "Light", is matched exactly against each available theme's Name.
        /// </summary>
        private void SetTheme()
        {
            var availableThemes = AvailableThemes;

            // Default to light theme in case we can't determine what to use.
            var theme = availableThemes.First();

            if (SystemParameters.HighContrast)
            {
                // The HighContrast theme isn't currently listed with the themes above
                // because there are currently no HighContrast theme resources available. We
                // could create a BaseTheme that's basically empty, ensuring that there are no
                // resource conflicts, but instead maybe we should improve theme support at some
                // point (maybe theme resources should only be defined where they differ from
                // the dynamic resources defined within the XAML, at which point the BaseTheme
                // could be removed, and the theme files would merge on top of the native
                // dynamic resources). For now just set the ThemeService to HighContrastTheme...
                theme = new HighContrastTheme();
            }
            else
            {
                var themeName = ConfigurationManager.GetSettingValue("Theme", "Light");
                theme = availableThemes.FirstOrDefault(availableTheme => availableTheme.Name == themeName);
            }

            ThemeService.SetTheme(theme);
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Kills suspended "git" processes. With once true (the OnExit call) it runs a single
        /// sweep. With false it schedules itself again five minutes later on the dispatcher,
        /// forming a repeating loop for the life of the app.
        /// </summary>
        private void KillOrphanedGitProcesses(bool once = true)
        {
            ProcessHelper.KillSuspendedProcesses("git");

            if ( !once ) Dispatcher.InvokeDelayedAction(
                    TimeSpan.FromMinutes(5),
                    () => KillOrphanedGitProcesses(false) );
        }

        // ReSharper disable once UnusedMember.Local
        private string GetRepoPathForCurrentDirectory()
		{
			var directory = Environment.CurrentDirectory;

			var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

			if ( string.Equals( directory, baseDirectory, StringComparison.CurrentCultureIgnoreCase ) ) return null;

			while ( true )
			{
				if ( string.IsNullOrEmpty( directory ) )
				{
					break;
				}

				if ( RepositoryManager.IsRepo( directory ) ) return directory;

				directory = FileHelper.GetDirectoryName( directory );
			}

			return null;
		}

		/// <summary>
		/// Handles the commandline arguments passed in.
		/// Arguments:
		///		/? or --help or -help => Shows command line options
		///		-url specify a clone url to process
		///		-f the next param is a location for a repo
		///		clone to clone a repo into default folder with url param
		///		status, log, search Opens the repo to the correct view
		/// </summary>
		/// <returns><c>true</c>, if repo or help was acted on <c>false</c> otherwise.</returns>
		/// <param name = "isFirstInstance"><c>true</c>, if first instance <c>false</c> otherwise.</param>
		private bool ProcessArguments(bool isFirstInstance)
		{
			// GetCommandLineArgs puts the executable path at index 0, so every command below is
			// read from index 1 onward.
			var args = Environment.GetCommandLineArgs();

			if ( args.Length > 1 && (string.Equals( args[1], "/?" ) ||
			                         string.Equals( args[1], "--help" ) ||
			                         string.Equals( args[1], "-help" )) )
			{
				//show commandline help
				if ( isFirstInstance )
				{
					DialogHelper.ShowMessageBox( Localisation.Messages.CommandLineHelpTitle, Localisation.Messages.CommandLineHelp,
					TaskDialogCommonButtons.Close, VistaTaskDialogIcon.None );
				}
				else
				{
					InstanceManager.ActivateInstance(new List<string> {InstanceCommands.InstanceHelpCommand});
				}

				return true;
			}

			var targetRepo = string.Empty;

			// Removes a "-f <path>" pair from the array and keeps the path in targetRepo, so the
			// positional checks that follow see the command at index 1. For example, [exe, -f,
			// C:\r, log] becomes [exe, log] with targetRepo set to C:\r. Because args is
			// reassigned, the loop bound is re-read after each removal.
			for ( int i = 0; i < args.Length; i++ )
			{
				if ( string.Equals( args[i], "-f" ) && i + 1 < args.Length )
				{
					targetRepo = args[i + 1];
					List<string> newArgs = new List<string>( args.Take( i ) );
					newArgs.AddRange( args.Skip( i + 2 ) );
					args = newArgs.ToArray();
				}
			}

			// Every branch here ends by returning true, even for an unrecognised command or one
			// missing its argument. Only a launch with no command reaches SingleInstanceOpenRepo
			// at the end.
			if ( args.Length > 1 )
			{
				if ( string.Equals( args[1], "-url" ) && args.Length > 2 )
				{
					String arg = args[2];
					// Extended integration links are tried first. When they carry no action this
					// method handles, the same URL falls through to the prefix stripping below.
					if ( HandleExtendedIntegrationUrl( isFirstInstance, arg ) )
						return true;

					if ( arg.StartsWith( "sourcetree://cloneRepo/", StringComparison.OrdinalIgnoreCase ) )
						arg = arg.Substring( 23 );
					else if ( arg.StartsWith( "github-windows://openRepo/", StringComparison.OrdinalIgnoreCase ) )
						arg = arg.Substring( 26 );

					// A blocked URL still returns true. A secondary instance therefore forwards
					// nothing, does not activate the running one, and just exits.
					if ( !IsAllowedExternalCloneScheme( arg ) )
					{
						Logger.LogWarning( string.Format( "Blocked disallowed clone URL scheme from URI handler: {0}", arg ) );
						return true;
					}

					// Bitbucket and GitHub URLs that yield a project identifier are cloned with a
					// remote project link. Any other URL falls back to a plain clone.
					if ( HandleUpgradedCloneUrl( isFirstInstance, arg ) )
						return true;

					if ( isFirstInstance )
					{
						//if it's the first instance then we can just have the repoManager clone this for us
						if ( RepositoryTabContainerViewModel != null ) RepositoryTabContainerViewModel.AddCloneNew( arg );
					}
					else
					{
						InstanceManager.ActivateInstance( new List<string>
						{InstanceCommands.InstanceCloneCommand, arg} );
					}
				}
				else if ( string.Equals( args[1], "clone" ) && args.Length > 2 )
				{
					// Follows the same path as -url but skips the prefix stripping and the
					// project-link detection. The raw argument goes straight through the scheme
					// check.
					String arg = args[2];
					if ( !IsAllowedExternalCloneScheme( arg ) )
					{
						Logger.LogWarning( string.Format( "Blocked disallowed clone URL scheme from command line: {0}", arg ) );
						return true;
					}
					if ( isFirstInstance )
					{
						//if it's the first instance then we can just have the repoManager clone this for us
						if ( RepositoryTabContainerViewModel != null ) RepositoryTabContainerViewModel.AddCloneNew( arg );
					}
					else
					{
						InstanceManager.ActivateInstance( new List<string>
						{InstanceCommands.InstanceCloneCommand, arg} );
					}
				}
				else if ( string.Equals( args[1], "status" ) )
				{
					//open the repo in the status view
					return SingleInstanceOpenRepo( isFirstInstance, targetRepo, RepoViewMode.FileStatus );
				}
				else if ( string.Equals( args[1], "log" ) )
				{
					//open the repo in the log view
					return SingleInstanceOpenRepo( isFirstInstance, targetRepo, RepoViewMode.Log );
				}
				else if ( string.Equals( args[1], "search" ) )
				{
					//open the repo in the search view
					string data = null;

					// The search text is optional. It travels to the running instance as the
					// fourth instance argument only when a view is also set.
					if ( args.Length > 2 ) data = args[2];

					return SingleInstanceOpenRepo( isFirstInstance, targetRepo, RepoViewMode.Search, data );
				}
				else if ( string.Equals( args[1], "filelog" ) && args.Length > 2 )
				{
					// For the first instance, the repo tab is opened and then the log of this file
					// is shown. A later instance forwards the repo and file path as two separate
					// arguments.
					String filepath = args[2];

					if ( isFirstInstance )
					{
						OpenRepoInTabThenLogFile( targetRepo, filepath );
					}
					else
					{
						InstanceManager.ActivateInstance( new List<string>
						{InstanceCommands.InstanceOpenRepoThenFileLogCommand, targetRepo, filepath} );
					}
				}
				else if ( string.Equals( args[1], "commit" ) )
				{
					if ( isFirstInstance )
					{
						OpenRepoInTabThenCommit( targetRepo );
					}
					else
					{
						InstanceManager.ActivateInstance( new List<string> {InstanceCommands.InstanceOpenRepoThenCommitCommand, targetRepo} );
					}
				}

				return true;
			}

			return SingleInstanceOpenRepo( isFirstInstance, targetRepo );
		}

		/// <summary>
		/// Opens a repo in a tab the view is specified as an argument
		/// If its not the first currInstance try to pass the call off to the 
		/// other currInstance
		/// </summary>
		/// <returns><c>true</c>, if open repo in tab was singled instanced, <c>false</c> otherwise.</returns>
		/// <param name="isFirstInstance">Is first currInstance</param>
		/// <param name="targetRepo">Target repo.</param>
		/// <param name="view">Repo view mode.</param>
		/// <param name="data">Data to pass along</param>
		private bool SingleInstanceOpenRepo( bool isFirstInstance, string targetRepo, RepoViewMode view = RepoViewMode.None,
		                                    string data = null )
		{
			// A null target returns false, meaning nothing was opened. Otherwise the view name,
			// and the data after it, are appended only when a view is given. This matches args[2]
			// and args[3], which the InstanceOpenRepoCommand handler reads back.
			if ( targetRepo != null )
			{
				if ( isFirstInstance )
					OpenRepoInTab( targetRepo, view, data );
				else
				{
					var args = new List<string> {InstanceCommands.InstanceOpenRepoCommand, targetRepo};

					if ( view != RepoViewMode.None )
					{
						args.Add( view.ToString() );

						if ( data != null ) args.Add( data );
					}

					InstanceManager.ActivateInstance( args );
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles the upgraded clone url.
		/// </summary>
		/// <returns><c>true</c>, if upgraded clone url was handled, <c>false</c> otherwise.</returns>
		/// <param name="isFirstInstance">If set to <c>true</c> is first instance.</param>
		/// <param name="url">URL.</param>
		private bool HandleUpgradedCloneUrl( bool isFirstInstance, string url )
		{
			// Only Bitbucket and GitHub clone URLs qualify. The base URL is the configured
			// canonical Bitbucket address or the fixed GitHub address.
			var type = RepoHelper.GetRemoteProjectLinkTypeFromCloneUrl( url );

			if ( type == RemoteProjectLinkType.Bitbucket || type == RemoteProjectLinkType.GitHub )
			{
				string owner, repo;
				string projLink;
				RepoHelper.GetRemoteProjectLinkDetailsFromCloneUrl( url, out owner, out repo, out projLink );

				var baseUrl = type == RemoteProjectLinkType.Bitbucket
					              ? BitbucketHost.GetCanonicalUrl( ConfigurationManager )
					              : "https://github.com";

				String username = null;

				// A username taken from an http or https URL wins. Otherwise the first
				// authenticating hosted account whose host id matches the link type, ignoring
				// case, supplies it. If there is still none, it becomes an empty string rather
				// than null.
				if ( url.StartsWith( "http", StringComparison.InvariantCultureIgnoreCase ) )
				{
					username = AuthenticationHelper.GetUsernameFromUri( url );
				}

				if ( String.IsNullOrEmpty( username ) )
				{
					foreach ( var account in AccountManager.HostedAccounts )
					{
						if ( account.Authenticate &&
						     ((account.HostInstance.Host.Id.Equals( "bitbucket", StringComparison.InvariantCultureIgnoreCase ) &&
						       type == RemoteProjectLinkType.Bitbucket) || (account.HostInstance.Host.Id.Equals( "github",
						                                                                                      StringComparison.
						                                                                                      InvariantCultureIgnoreCase ) &&
						                                                    type == RemoteProjectLinkType.GitHub)) )
						{
							username = account.Credentials.Username;
							break;
						}
					}
				}

				// Finally - if no username is found, just set it to an empty string.
				if ( String.IsNullOrEmpty( username ) )
					username = String.Empty;

				// Without a project identifier the URL is not handled here. Returning false lets
				// ProcessArguments clone it plainly.
				if ( !String.IsNullOrEmpty( projLink ) )
				{
					var link = new RepositoryRemoteProjectLink
					{
						Type = type,
						BaseUrl = baseUrl,
						Identifier = projLink,
						Username = username,
						RemoteName = "origin"
					};

					if ( isFirstInstance )
					{
						CloneWithRemoteProjectLink( url, link );

					}
					else
					{
						// Newlines are stripped so the serialized link stays a single line within
						// the string argument list. The receiving handler deserializes it from
						// args[2].
						string repoLink = link.SerializeToString();
						repoLink = repoLink.Replace( Environment.NewLine, string.Empty );
						InstanceManager.ActivateInstance( new List<string>
						{
							InstanceCommands.InstanceCloneWithLinkCommand,
							url,
							repoLink
						} );
					}

					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// Parses the URL's parameters into a remote project link and fills in the canonical
        /// Bitbucket base URL when a Bitbucket link has none. Only the exact, case-sensitive
        /// actions cloneRepo and checkoutRef are handled. checkoutRef also needs a non-empty ref;
        /// otherwise the method returns false and the caller goes on.
        /// </summary>
        private bool HandleExtendedIntegrationUrl(bool isFirstInstance, string url)
        {
            var parameters = RepoHelper.ParseParametersFromCloneURL(url);
            var link = RepoHelper.ParseFromCloneUrlParameters(parameters);
            if (link.Type == RemoteProjectLinkType.Bitbucket && link.BaseUrl == null)
            {
                link.BaseUrl = BitbucketHost.GetCanonicalUrl(ConfigurationManager);
            }

            String action;
            // When "action" is absent, TryGetValue leaves it null, both String.Equals checks fail,
            // and the method returns false.
            parameters.TryGetValue("action", out action);
            if (String.Equals(action, "cloneRepo"))
            {
                if (!IsAllowedExternalCloneScheme(link.CloneUrl))
                {
                    Logger.LogWarning(string.Format("Blocked disallowed clone URL scheme from extended integration URL: {0}", link.CloneUrl));
                    return true;
                }
                if (isFirstInstance)
                {
                    CloneWithRemoteProjectLink(link.CloneUrl, link);
                }
                else
                {
                    string repoLink = link.SerializeToString();
                    repoLink = repoLink.Replace( Environment.NewLine, string.Empty );
                    // The argument order here, command, clone URL and then serialized link, is the
                    // order the InstanceCloneWithLinkCommand handler reads back.
                    InstanceManager.ActivateInstance(new List<string> { InstanceCommands.InstanceCloneWithLinkCommand, link.CloneUrl, repoLink });
                }
                return true;
            }
            else if (String.Equals(action, "checkoutRef"))
            {
                if (!IsAllowedExternalCloneScheme(link.CloneUrl))
                {
                    Logger.LogWarning(string.Format("Blocked disallowed clone URL scheme from extended integration checkoutRef URL: {0}", link.CloneUrl));
                    return true;
                }
                String refVal;
                parameters.TryGetValue("ref", out refVal);
                if (!String.IsNullOrEmpty(refVal))
                {
                    if (isFirstInstance)
                    {
                        CheckoutRefWithProjectLink(link.CloneUrl, refVal, link);
                    }
                    else
                    {
                        string repoLink = link.SerializeToString();
                        repoLink = repoLink.Replace( Environment.NewLine, string.Empty );
                        // Four entries in a fixed order: command, clone URL, ref and serialized
                        // link. The receiving handler requires at least four and reads them by
                        // position.
                        InstanceManager.ActivateInstance(new List<string>
                                                     {
                                                         InstanceCommands.InstanceCheckoutRefCommand,
                                                         link.CloneUrl,
                                                         refVal,
                                                         repoLink
                                                     });
                    }
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// The single currInstance SingleInstanceCalled event handler
		/// </summary>
		private void SingleInstanceOnSingleInstanceCalled(object sender, IInstanceCallEventArgs evtargs)
		{
			// Instance calls can arrive on a thread other than the UI thread. The handler re-runs
			// itself synchronously on the dispatcher thread and returns, so every branch below
			// touches windows only on that thread.
			if (Dispatcher.Thread != Thread.CurrentThread ) {

				Dispatcher.Invoke(() => SingleInstanceOnSingleInstanceCalled(sender, evtargs));
				return;
			}

			if ( evtargs.Args == null ) return;

			var args = evtargs.Args.ToList();

			// A null or empty argument list is ignored. Otherwise args[0] selects the command, and
			// each branch checks the count it needs before indexing.
			if ( !args.Any() ) return;

            //first item is the instance command
            var instanceCommandString = args[0];

            Logger.LogDebug("SingleInstance called with arguments: arg[0]=[{0}]", instanceCommandString);

			// A bare activate only brings the main window forward when one exists. This is what a
			// secondary instance sends when it had nothing else to forward.
			if ( instanceCommandString.Equals( InstanceCommands.InstanceActivateCommand ) )
			{
                Logger.LogDebug("SingleInstance [{0}]", InstanceCommands.InstanceActivateCommand);

                if (Application.Current.MainWindow != null)
				{
                    Logger.LogDebug("SingleInstance activating");
					Application.Current.MainWindow.Activate();
				}
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceCloneCommand ) && args.Count > 1 )

			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var repoLink = args[1];
				if ( RepositoryTabContainerViewModel != null ) RepositoryTabContainerViewModel.AddCloneNew( repoLink );
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceCloneWithLinkCommand ) && args.Count > 2 )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var cloneUrl = args[1];
				var repoLink = args[2];
				// A link that fails to deserialize comes back null, and the clone is then skipped
				// without any message.
				var link = Utils.GeneralHelper.DeserializeFromString<RepositoryRemoteProjectLink>( repoLink );

				if ( link != null ) CloneWithRemoteProjectLink( cloneUrl, link );
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceCheckoutRefCommand ) && args.Count >= 4 )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var cloneUrl = args[1];
				var refToCheckOut = args[2];
				var repoLink = args[3];

                // The clone URL is checked again on receipt, before the link is deserialized,
                // because these arguments come from another process.
                if (!IsAllowedExternalCloneScheme(cloneUrl))
                {
                    Logger.LogWarning( string.Format( "Blocked disallowed clone URL scheme from checkoutRef instance command: {0}", cloneUrl ) );
                    return;
                }

				var link = Utils.GeneralHelper.DeserializeFromString<RepositoryRemoteProjectLink>( repoLink );

				// The checkout needs a deserialized link and a non-empty ref. If either is
				// missing, the command is dropped without any message.
				if ( link != null && !String.IsNullOrEmpty( refToCheckOut ) && !String.IsNullOrEmpty( repoLink ) )
				{
					CheckoutRefWithProjectLink( cloneUrl, refToCheckOut, link );
				}
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceOpenRepoCommand ) && args.Count > 1 )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var repoPath = args[1];
				RepoViewMode view = RepoViewMode.None;
				String data = null;

				// When args[2] is not a valid view name, Enum.TryParse leaves view at
				// default(RepoViewMode). The optional data in args[3] is passed along unchanged.
				if ( args.Count > 2 ) Enum.TryParse( args[2], out view );

				if ( args.Count > 3 ) data = args[3];

				OpenRepoInTab( repoPath, view, data );
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceHelpCommand ) )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				//show commandline help
				DialogHelper.ShowMessageBox( Localisation.Messages.CommandLineHelpTitle, Localisation.Messages.CommandLineHelp,
				                 TaskDialogCommonButtons.Close, VistaTaskDialogIcon.None );
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceOpenRepoThenFileLogCommand ) && args.Count > 2 )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var repoPath = args[1];
				var filePath = args[2];

				OpenRepoInTabThenLogFile( repoPath, filePath );
			}
			else if ( instanceCommandString.Equals( InstanceCommands.InstanceOpenRepoThenCommitCommand ) && args.Count > 1 )
			{
				if ( Application.Current.MainWindow != null ) Application.Current.MainWindow.Activate();

				var repoPath = args[1];

				OpenRepoInTabThenCommit( repoPath );
			}
		}

        /// <summary>
        /// Opens the tab, or selects it if already open, so that GetRepoTabViewModel can find it.
        /// If the tab still is not found, the null-conditional call skips the commit.
        /// </summary>
        private void OpenRepoInTabThenCommit( string repoPath)
        {
            // open repo in tab
            OpenRepoInTab( repoPath );

            RepositoryTabContainerViewModel.GetRepoTabViewModel( repoPath )?.Commit();
        }

        /// <summary>
        /// Same two-step pattern as OpenRepoInTabThenCommit. The file log is shown only if a tab
        /// view model exists for repoPath after the open.
        /// </summary>
        private void OpenRepoInTabThenLogFile( string repoPath, string filepath )
        {
            // open repo in tab
            OpenRepoInTab( repoPath );

            RepositoryTabContainerViewModel.GetRepoTabViewModel( repoPath )?.LogFile( filepath );
        }

		/// <summary>
		/// Onboards the user if required
		/// </summary>
		private void OnboardIfRequired()
		{
		    // Returns at once when onboarding was already completed. A cancelled onboarding shuts
		    // the app down. A completed one launches the SSH agent, passing true, and saves
		    // settings.
		    if (OnboardingManager.Completed) return;

		    if (!Onboard())
		    {
		        ShutdownImmediately();
			    return;
            }

            SshKeyManager.LaunchSshAgent(true);

            //We may have modified the settings!
            ConfigurationManager.SaveSettings();
        }

        /// <summary>
        /// Public so onboarding can also be started outside OnboardIfRequired. It returns whatever
        /// the onboarding manager's Run reports.
        /// </summary>
        public bool Onboard()
        {
            return OnboardingManager.Run();
        }

        /// <summary>
        /// Misc tasks to take care of when the startup window is displayed
        /// </summary>
        public void DoWindowStartupTasks()
        {
            if (DvcsManager != null)
            {
                // Every DVCS checks its availability first. Only the enabled ones then get a
                // handler, to which the diff and merge tool settings are written.
                foreach (var dvcs in DvcsManager.Dvcses)
                {
                    dvcs.DetermineAvailability();
                }

                // Get the external difftool and mergetool so we can inform SourceTree
                // of their existence.
                var diffTool = DiffMergeToolsManager?.DiffTool;
                var mergeTool = DiffMergeToolsManager?.MergeTool;

                foreach (var repoHandler in DvcsManager.Dvcses
                    .Where(a => a.IsEnabled)
                    .Select(dvcs => dvcs.GetHandler()))
                {
                    // The diff tool is written to each enabled handler only when
                    // ToolConfigurationIsValid holds and the settings allow modifying config
                    // files. A null path or argument string is sent as empty.
                    if (diffTool != null && ToolConfigurationIsValid(diffTool) &&
                        Properties.Settings.Default.AllowModifyConfigFiles)
                    {
                        repoHandler.ConfigureDiffTool((diffTool.ToolPath ?? string.Empty),
                        (diffTool.DiffCommandArgs ?? string.Empty));
                    }

                    // The merge tool needs its path and arguments both blank or both filled; for
                    // example, a path with blank arguments is skipped. The existing trustExitCode
                    // and keepBackup values are read back from global config and passed on. An
                    // unset or non-boolean value parses to false.
                    if (mergeTool != null &&
                        string.IsNullOrWhiteSpace(mergeTool.ToolPath) == string.IsNullOrWhiteSpace(mergeTool.MergeCommandArgs) &&
                        Properties.Settings.Default.AllowModifyConfigFiles)
                    {
                        var trustExitCode = repoHandler.GetGlobalConfig("mergetool.sourcetree.trustExitCode", null);
                        bool.TryParse(trustExitCode, out var trustExitCodeResult);

                        var keepBackup = repoHandler.GetGlobalConfig("mergetool.sourcetree.keepBackup", null);
                        bool.TryParse(keepBackup, out var keepBackupResult);

                        repoHandler.ConfigureMergeTool((mergeTool.ToolPath ?? string.Empty),
                            (mergeTool.MergeCommandArgs ?? string.Empty),
                            trustExitCodeResult,
                            keepBackupResult);
                    }
                }
            }

            // Bookmarks load before tabs are reopened, so the restored tabs and any later bookmark
            // prompt see the saved bookmark list.
            BookmarkManager?.LoadBookmarks();

            // Note: Should only be a single thread opening tabs (and if it isn't, it won't work)
            RepositoryTabContainerViewModel?.ReopenTabs();

            // The opt-in prompt, unless the welcome wizard's EULA stage already asked.
            if (ConfigurationManager.GetSettingValue("AnalyticsDisplayOptIn", false))
            {
                new View.Analytics.AnalyticsWindow { DataContext = new ViewModel.Analytics.AnalyticsWindowViewModel(AnalyticsService), Owner = Application.Current.MainWindow }.ShowDialog();
                ConfigurationManager.SetSettingValue("AnalyticsDisplayOptIn", false);
            }

            AnalyticsService?.Initialize();
            AnalyticsService?.LaunchHeartBeat();
            NPSService?.Initialize();
            NPSService?.LaunchHeartBeat();
            NPSService?.LaunchSetUsedInHour(true);

            // Open a new repo in a tab on startup
            if ( InstanceManager != null && InstanceManager.StartNewInstance )
            {
                ProcessArguments( true );
            }
        }

        /// <summary>
        /// Applies the same both-or-neither rule as the merge tool check. The tool is valid when
        /// the path and the diff arguments are both set or both blank. A null tool is invalid.
        /// </summary>
        private bool ToolConfigurationIsValid(IDiffMergeTool tool)
        {
            if (tool == null || string.IsNullOrWhiteSpace(tool.ToolPath) && !string.IsNullOrWhiteSpace(tool.DiffCommandArgs))
            {
                return false;
            }

            if (tool == null || !string.IsNullOrWhiteSpace(tool.ToolPath) && string.IsNullOrWhiteSpace(tool.DiffCommandArgs))
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Used for tasks that need to be delayed until after the first window is visible.
		/// </summary>
		public void DoStartupTasksAfterFirstWindowDisplayed()
		{
		    if (Properties.Settings.Default.AutoStartSSHAgent)
		    {
		        SshKeyManager.LaunchSshAgent(false);
		    }

            if (!InstallationHelper.CheckForExistingURLHandler() && Properties.Settings.Default.IsURIAssociated)
            {
                Dispatcher.InvokeDelayedAction(TimeSpan.FromSeconds(4), () => ConfigureURLHandlers());
            }

            RepositoryManager?.StartRemoteBackgroundCheck();
            RepositoryMonitorManager?.OnStartUp();
            RepositoryMonitorManager?.RefreshFileSystemMonitoring();
        }

		/// <summary>
		/// Happens when the application exists, used to do any cleanup work.
		/// </summary>
		public void OnExit(ExitEventArgs e)
		{
            // The instance handler is deregistered first, so no forwarded command runs during
            // teardown. Saving is skipped for a secondary instance. Monitoring, the SSH agent and
            // the process factory are shut down before a final one-shot sweep of suspended git
            // processes.
            InstanceManager?.DeactivateInstance(SingleInstanceOnSingleInstanceCalled);

			//Don't save settings if we are a secondary instance that just activated a currInstance and need to close,
			//otherwise we will save settings that are out of date
			if ( !_disableShutdownSave )
			{
                BookmarkManager?.SaveBookmarks();

                RepositoryTabContainerViewModel?.SaveOpenTabs();

                ConfigurationManager?.SaveSettings();
			}

            RepositoryMonitorManager?.OnExit();

            SshKeyManager?.KillSshAgent();

            RepoProcessFactory?.Dispose();

            KillOrphanedGitProcesses(true);

			var inFocusProcesses = InFocusProcesses;
			if ( inFocusProcesses == null ) return;

			// Unlike Activate and OnDeactivated, Stop is called here directly, not through an
			// async lambda.
			inFocusProcesses.ToList().ForEach( p => p.Stop() );
        }

		/// <summary>
		/// A call with a path alone binds to the one-parameter overload below, since C# prefers the
		/// overload that needs no optional arguments. Both forward to the tab container and return
		/// whether the repo was opened.
		/// </summary>
		public bool OpenRepoInTab( string path, RepoViewMode atView = RepoViewMode.None, string viewData = null )
		{
            return RepositoryTabContainerViewModel.OpenRepoInTab(path, atView, viewData);
		}

		public bool OpenRepoInTab( string path )
		{
			return RepositoryTabContainerViewModel.OpenRepoInTab( path );
		}

		/// <summary>
		/// Calls from other threads are marshalled to the dispatcher thread. When Dispatcher is
		/// still null, as during the constructor's settings check, shutdown runs on the calling
		/// thread. _terminating is set before Shutdown, so OnStartup can stop even though Shutdown
		/// returns.
		/// </summary>
		public void ShutdownImmediately( int exitCode = 0 )
		{
			if ( Dispatcher != null && Dispatcher.Thread != Thread.CurrentThread )
			{
				Dispatcher.Invoke( (System.Action) (() => ShutdownImmediately( exitCode )) );
				return;
			}

			_terminating = true;
			Application.Current.Shutdown( exitCode );
		}

		/// <summary>
		/// Shows the browse for repo dialog, and handles opening the repo when selected
		/// </summary>
		public void BrowseForRepository()
		{
			// A cancelled folder dialog returns empty and nothing happens. A folder that is not a
			// repository shows a warning. A repository that opens triggers the offer to bookmark
			// open tabs.
			var path = WindowsOSHelper.BrowseForFolder( Localisation.Messages.OpenRepositoryTitle );

			if ( !String.IsNullOrEmpty( path ) )
			{
				if ( !RepositoryManager.IsRepo( path ) )
				{
					DialogHelper.ShowMessageBox( Localisation.Messages.NotAValidRepoTitle,
					                 string.Format( Localisation.Messages.NotAValidRepoMsg, path ),
					                 TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Warning );
				}
				else
				{
					if ( RepositoryTabContainerViewModel.OpenRepoInTab( path ) )
                    {
                        BookmarkOpenRepositories();
                    }
				}
			}
		}

		/// <summary>
		/// Restarts the application
		/// </summary>
		public void Restart()
		{
			// Runs on the dispatcher thread and deregisters the instance handler so the new
			// process can register as the first instance. The WinForms restart launches a new
			// process, and the WPF Shutdown then ends this one.
			if ( Thread.CurrentThread != Dispatcher.Thread )
			{
				Dispatcher.Invoke( Restart );
				return;
			}

			InstanceManager.DeactivateInstance( SingleInstanceOnSingleInstanceCalled );

			// hack in a delay to allow the threads time to shut down so you can reopen last repos
			if ( InstanceManager.StartNewInstance )
			{
				Thread.Sleep( 1500 );
			}

            System.Windows.Forms.Application.Restart();
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Register that sourcetree uses internal IE version
		/// http://msdn.microsoft.com/en-us/library/ee330730(v=vs.85).aspx#browser_emulation
		/// </summary>
		private void RegisterBrowserEmulationMode()
		{
			// The registry value is named after this process's executable file name. It is skipped
			// when running inside the Visual Studio designer processes, compared
			// case-insensitively.
			var appName = Path.GetFileName( Process.GetCurrentProcess().MainModule.FileName );

			// Don't do this check in the designer
			if ( String.Compare( appName, "devenv.exe", true ) == 0 ||
			     String.Compare( appName, "XDesProc.exe", true ) == 0 )
				return;

			uint ieval = 99999;

			RegisterBrowserEmulationModeKey( "FEATURE_BROWSER_EMULATION", appName, ieval );
		}

		private void RegisterBrowserEmulationModeKey( String feature, String appName, uint value )
		{
			const string resourcePath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\";

			// CreateSubKey opens the key when it exists and creates it otherwise, so each launch
			// simply overwrites the per-user DWORD.
			using ( var key = Registry.CurrentUser.CreateSubKey( resourcePath + feature, RegistryKeyPermissionCheck.ReadWriteSubTree ) )
			{
				key.SetValue( appName, value, RegistryValueKind.DWord );
			}
		}

		/// <summary>
		/// Sets or resets the URL handler association
		/// </summary>
		/// <param name="displaySuccess">displays a taskdialog if the operation was successful</param>
		public void ConfigureURLHandlers( bool displaySuccess = false )
		{
			WindowsOSHelper.SetURIAssociation( displaySuccess );
		}

		/// <summary>
		/// Checkout the specified cloneUrl and ref
		/// </summary>
		/// <param name="url">CloneUrl or RepositoryUrl (it is taken into account link type)</param>
		/// <param name="refParam">The ref to check out</param>
		/// <param name="link">The RepositoryRemoteLink</param>
		private void CheckoutRefWithProjectLink( string url, string refParam, RepositoryRemoteProjectLink link )
		{
			// Opens a non-modal window whose view model carries out the checkout with the passed
			// managers. This method returns as soon as the window is shown.
			var window = new RemoteUrlActionWindow();
			var model = new RemoteUrlActionWindowViewModel( url, refParam, link,
			                                               CustomActionsManager, SchedulerManager,
			                                               RepositoryManager, Dispatcher, AccountManager, 
                                                           BookmarkManager, DvcsManager, RepositoryMonitorManager, ProcessDialogViewManager,
                                                           RepositoryTabContainerViewModel,
                                                           ConfigurationManager, NotificationsManager);
			window.DataContext = model;
			window.Show();
		}

        public static bool IsAllowedExternalCloneScheme(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            var trimmed = url.Trim();
            if (trimmed.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ||
                trimmed.StartsWith("\\\\") || trimmed.StartsWith("//") || trimmed.StartsWith("\\") || trimmed.StartsWith("/"))
            {
                return false;
            }

            return AllowedCloneSchemes.Any(s => trimmed.StartsWith(s, StringComparison.OrdinalIgnoreCase));
        }

		/// <summary>
		/// Clone the specified repository with a remote associated
		/// </summary>
		/// <param name="url">CloneUrl or RepositoryUrl (it is taken into account link type)</param>
		/// <param name="link">The RepositoryRemoteLink</param>
		private void CloneWithRemoteProjectLink( string url, RepositoryRemoteProjectLink link )
		{
            // The last gate before a clone starts. Every path from arguments, integration URLs and
            // instance commands reaches the tab container through here, with a blank or disallowed
            // URL only logged.
            if (!string.IsNullOrWhiteSpace(url) && IsAllowedExternalCloneScheme(url))
            {
                RepositoryTabContainerViewModel.AddCloneNew(url, link);
            }
            else
            {
                Logger.LogWarning(string.Format("Blocked invalid or disallowed clone URL: {0}", url));
            }
		}

        /// <summary>
		/// Help user to bookmark their just opened repositories
		/// </summary>
		public void BookmarkOpenRepositories()
		{
            // Prompts only when offering is enabled (the default is true) and at least one
            // repository key among the open tabs is not bookmarked yet. The dialog factory decides
            // the rest.
            var offerToCreateBookmarks = ConfigurationManager.GetSettingValue("OfferToCreateBookmarks", true);

            if (offerToCreateBookmarks)
            {
                var reposNotBookmarked = RepositoryManager.RepositoriesInTabs.Where(pair => !BookmarkManager.IsRepositoryBookmarked(pair.Key)).Select(pair => pair.Key).ToList();

                if (reposNotBookmarked.Any())
                {
                    AddToBookmarksDialogFactory.ShowDialog();
                }
            }
		}

        /// <summary>
        /// Only checks whose exact runtime type is WpfSpellCheckerPreFlightCheck run; subclasses
        /// and other checks are skipped. The first failing check returns false, and an empty list
        /// returns true.
        /// </summary>
        public bool RunPreFlightChecks()
        {
            foreach (var check in PreFlightChecks)
            {
                if (check.GetType() == typeof(WpfSpellCheckerPreFlightCheck))
                {
                    if (!check.Run())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        [Import("AddToBookmarksDialogFactory", AllowDefault = true)]
        public IDialogFactory AddToBookmarksDialogFactory { get; private set; }

        /// <summary>
        /// Collects every exported preflight check. RunPreFlightChecks filters them by exact type.
        /// </summary>
        [ImportMany(typeof(IPreFlightCheck))]
        public IEnumerable<IPreFlightCheck> PreFlightChecks { get; private set; }

        [Import]
        public IBookmarkManager BookmarkManager { get; private set; }

        #region imports/exports

        [Import]
        public IRepositoryMonitorManager RepositoryMonitorManager { get; private set; }

        [Import]
        public ISchedulerManager SchedulerManager { get; private set; }

        [Import]
        public ITraceManager TraceManager { get; private set; }

        [Import]
        public IFailureHandler FailureHandler { get; private set; }

        /// <summary>
        /// Optional import. OnExit and DoWindowStartupTasks null-check it before use.
        /// </summary>
        [Import(AllowDefault = true)]
        public IInstanceManager InstanceManager { get; private set; }

        [Import]
        public IWebManager WebManager { get; private set; }

        [Import]
        public IInteractionsManager InteractionsManager { get; private set; }

        [Import]
        public IDvcsManager DvcsManager { get; private set; }

		[Import]
		public ICustomActionsManager CustomActionsManager { get; private set; }

        /// <summary>
        /// Used for all UI-thread checks and marshalling in this class, and for the delayed actions
        /// scheduled on the UI thread.
        /// </summary>
        [Import]
        public IDispatcher Dispatcher { get; private set; }

		[Import]
		public IConfigurationManager ConfigurationManager { get; private set; }

		[Import]
		public IDiffMergeToolsManager DiffMergeToolsManager { get; private set; }

		[Import]
		public IAnalyticsDataManager AnalyticsDataManager { get; private set; }

		[Import]
		public IAccountManager AccountManager { get; private set; }

		[Import]
		public IRepositoryManager RepositoryManager { get; private set; }

		[Import]
		public IFileListViewManager FileListViewManager { get; private set; }

		[Import]
		public IFileListContainerViewManager FileListContainerViewManager { get; private set; }

		[Import]
		public IDiffViewManager DiffViewManager { get; private set; }

		[Import]
		public IChangeSetViewManager ChangeSetViewManager { get; private set; }

		[Import]
		public IApplicationManager ApplicationManager { get; private set; }

		[Import]
		public ISshKeyManager SshKeyManager { get; private set; }

		[Import]
		public IRepoProcessFactory RepoProcessFactory { get; private set; }

        [Import]
        public IDownloadManager DownloadManager { get; private set; }

        [Import]
        public IHostUiManager HostUiManager { get; private set; }

        [Import]
        public IAuthenticationUIManager AuthenticationUiManager { get; private set; }

        [Import]
        public IHostManager HostManager { get; private set; }

        [Import]
        public IProcessDialogViewManager ProcessDialogViewManager { get; private set; }

        [Import]
        public INotificationsManager NotificationsManager { get; private set; }

        [Import]
        public IOnboardingManager OnboardingManager { get; private set; }

        /// <summary>
        /// Manager for preferences definitions.
        /// </summary>
        [Import]
        public IPreferencesManager PreferencesManager { get; private set; }

        /// <summary>
        /// Optional service that deals with updating preferences after an update.
        /// </summary>
        [Import(AllowDefault = true)]
        public IPreferencesUpdateService PreferencesUpdateService { get; private set; }

        /// <summary>
        /// Each in-focus process is started by Activate, paused by OnDeactivated and stopped by
        /// OnExit.
        /// </summary>
        [ImportMany]
        public IEnumerable<IInFocusProcess> InFocusProcesses { get; private set; }

        [ImportMany]
        public IEnumerable<ViewModel.ISideBarRoot> SideBarRoots { get; private set; }

        [Import]
        public UI.Theme.Wpf.Theme.IThemeService ThemeService { get; private set; }

        [Import(AllowDefault = true)]
        public SourceTree.Analytics.IAnalyticsService AnalyticsService { get; private set; }

        [Import(AllowDefault = true)]
        public Analytics.IWindowsCrashAnalyticsService CrashAnalyticsService { get; private set; }

        [Import(AllowDefault = true)]
        public Analytics.IAnalyticsNPSService NPSService { get; private set; }

        #endregion

        /// <summary>
        /// Without an updater it only logs. A TypeInitializationException from the update is logged
        /// and startup continues; any other exception propagates to OnStartup.
        /// </summary>
        public void UpgradeUserConfig()
        {
            
            if (ApplicationUpdater == null)
            {
                Logger.LogDebug("No ApplicationUpdater defined so nothing to do to update user settings.");
            }
            else
            {
                try
                {
                    ApplicationUpdater.UpdateUserConfig();
                }
                catch (TypeInitializationException exception)
                {
                    // Reports that the static constructor was invoked, but it threw an exception. 
                    // This is an "expected" exception type when updating the user's config - we 
                    // can log it and continue, just a couple of settings won't work properly, 
                    // but this application should be able to launch.
                    // This should work on the second launch after the application is installed.

                    Logger.LogError(exception, "Unable to complete user config update");
                }
            }
        }

        /// <summary>
        /// MEF calls this once all imports are set, so the i18n loader can read the imported
        /// ConfigurationManager before OnStartup continues.
        /// </summary>
        public void OnImportsSatisfied()
        {
            SetI18N();
        }

        private void SetI18N()
        {
            I18nHelper.LoadI18n(ConfigurationManager);

            // Overrides the default Language of every FrameworkElement with the current culture's
            // IETF tag, so WPF bindings format numbers and dates in that culture instead of WPF's
            // default en-US. Metadata for a type can be overridden only once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(
System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        }


        /// <summary>
        /// Treats two elements as equal when both carry a name attribute with the same value. The
        /// hash uses the element name, which all children of a user.config settings section share
        /// (setting). Elements equal by name attribute therefore also land in the same hash bucket
        /// for Except.
        /// </summary>
        private class ConfigurationElementComparer : IEqualityComparer<XElement>
        {
            public bool Equals(XElement x, XElement y)
            {
                if (x == null || y == null)
                {
                    return false;
                }

                var xmlnsX = x.Attribute("name");
                var xmlnsY = y.Attribute("name");

                if (xmlnsX == null || xmlnsY == null)
                {
                    return false;
                }

                return xmlnsX.Value == xmlnsY.Value;
            }

            public int GetHashCode(XElement x)
            {
                return x.Name.GetHashCode();
            }
        }
	}
}
