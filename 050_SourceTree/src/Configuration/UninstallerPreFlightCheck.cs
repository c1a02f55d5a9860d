/*
 * Looks for older SourceTree installs recorded under the machine-wide Windows uninstall registry
 * keys and, if any are found, shows one suppressible message listing them with a help link. Run
 * returns at once when the "HasCheckedForOlderInstall" setting is true, and the dialog's callback
 * writes the user's choice back to that setting. FindVersionsRegistry reads a cut-off version from
 * configuration and merges the matches from both uninstall paths, in the order they are searched.
 * SearchRegistryForUninstallers keeps an entry only when its version is below both the running
 * assembly's version and that cut-off. Run returns true on every path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SourceTree.Notifications;
using SourceTree.Localisation;
using SourceTree.Shared;
using SRM = SourceTree.Localisation.Messages;
using slf4net;

namespace SourceTree.Configuration
{
    [Export(typeof(IPreFlightCheck))]
    public class UninstallerPreFlightCheck : IPreFlightCheck
    {
        public const string UninstallRegPath64Bit = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string UninstallRegPath32Bit = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private INotificationsManager _notificationsManager;
        private IConfigurationManager _configurationManager;
        /// <summary>
        /// Version of the executing assembly. An entry must be strictly older than this to be
        /// reported.
        /// </summary>
        private Version _currentVersion;

        [ImportingConstructor]
        public UninstallerPreFlightCheck(INotificationsManager notificationsManager, IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => notificationsManager);
            Require.ArgumentNotNull(() => configurationManager);
            _notificationsManager = notificationsManager;
            _configurationManager = configurationManager;
            _currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
        }

        public bool Run()
        {
            // Defaults to false when the setting has never been stored, so the scan runs on first
            // start.
            bool dontShowAgain = _configurationManager.GetSettingValue("HasCheckedForOlderInstall", false);
            if (dontShowAgain)
            {
                return true; // user said don't bother us again, so we're done here.
            }

            var versions = FindVersionsRegistry();

            // this returns a string formatted like: "1.0.0.0 - (C:\Path\To\Uninstaller)\n (next uninstaller version, if any)..."
            string versionText = string.Join(Environment.NewLine,
                                             versions.Select(p =>
                                                 {
                                                     return p.Item2.ToString() + " - " + "(" + p.Item1 + ")";
                                                 }));

            // The prompt appears only when at least one older install was found.
            if (versions.Count > 0)
            {
                // dontShowAgain is always false at this point because the true case returned
                // earlier. The callback stores the user's suppression choice d, so later runs stop
                // at the first check.
                _notificationsManager.MaybeShowSuppressedMessageBox(Labels.UninstallOldVersionTitle,
                    SRM.UninstallOldVersionPrompt + versionText + "\n" + GetHelpLink(),
                    null, dontShowAgain, (d) =>
                    {
                        _configurationManager.SetSettingValue("HasCheckedForOlderInstall", d);
                    }, "");
            }

            return true;
        }

        private string GetHelpLink()
        {
            // Uses the built-in default address when the setting is absent.
            var url = _configurationManager.GetSettingValue("MigratingFromLegacyInstallDocumentationUrl", "https://docs.example/x/legacy-install");
            // Returns anchor markup. Run places it after the version list, separated by a "\n".
            return $@"<a href=""{url}"">{Labels.MigratingFromLegacyInstall}</a>";
        }

        private List<Tuple<string, Version>> FindVersionsRegistry()
        {
            var uninstallLocationAndVersions = new List<Tuple<string, Version>>();
            var firstSquirrelVersion = _configurationManager.GetSettingValue("FirstSquirrelVersion", "9.9.9.9");

            // An unparseable cut-off gives an empty list, so Run shows nothing.
            if (!System.Version.TryParse(firstSquirrelVersion, out var squirrelVersion))
            {
                Logger.Error("FirstSquirrelVersion is undefined or invalid [{0}]. do nothing", firstSquirrelVersion);
                return uninstallLocationAndVersions;
            }

            // NB: We restrict the search to where our installers write things, nothing else
            uninstallLocationAndVersions.AddRange(SearchRegistryForUninstallers(UninstallRegPath64Bit, squirrelVersion));
            uninstallLocationAndVersions.AddRange(SearchRegistryForUninstallers(UninstallRegPath32Bit, squirrelVersion));

            return uninstallLocationAndVersions;
        }

        public IEnumerable<Tuple<string, Version>> SearchRegistryForUninstallers(string key, Version cutOffVersion)
        {
            var uninstallLocationAndVersions = new List<Tuple<string, Version>>();

            try
            {
                // open the key and walk through all child keys
                using (var registryKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    // A missing uninstall key yields no entries rather than an error.
                    if (registryKey == null) { return uninstallLocationAndVersions; }

                    // "sub-key" here means like "ThisIsAKey\\ThisIsASubKey". So for example,
                    // the below is for finding the uninstall path for a program name + version
                    // and is represented as such:
                    // SOFTWARE\\Microsoft\\Windows\CurrentVersion\\Uninstall\\{program}\\UninstallString
                    foreach (string subkey in registryKey.GetSubKeyNames())
                    {
                        using (RegistryKey programKey = registryKey.OpenSubKey(subkey))
                        {
                            // using "StartsWith" here because we don't know what the product exactly is called.
                            // there's also a number erroneously appended to the Source Tree display name in registry.
                            if (programKey.GetValue("DisplayName", "").ToString().StartsWith("SourceTree"))
                            {
                                // Version.Parse throws when DisplayVersion is missing or
                                // malformed. The catch below then ends the walk of this key, but
                                // entries already collected are kept.
                                var version = Version.Parse(programKey.GetValue("DisplayVersion").ToString());
                                var record = new Tuple<string, Version>(programKey.GetValue("InstallLocation").ToString(), version);

                                if (version < _currentVersion && version < cutOffVersion && !uninstallLocationAndVersions.Contains(record))
                                {
                                    uninstallLocationAndVersions.Add(record);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged, and the list built up to this point is returned.
                Logger.Error(ex,"Unable to find Uninstaller versions");
            }

            return uninstallLocationAndVersions;
        }

        /// <summary>
        /// Logs under the IPreFlightCheck type rather than this class.
        /// </summary>
        static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(IPreFlightCheck));
    }
}
