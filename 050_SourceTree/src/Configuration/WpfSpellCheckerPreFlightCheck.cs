/*
 * Cleans the current user's "_GLOBAL_" spelling-dictionary list in the registry by dropping paths
 * whose files no longer exist. Missing or blank entries are sorted out from existing files first.
 * If every missing entry is blank, the value is rewritten silently. Otherwise it is rewritten only
 * when the automatic clean-up setting is on or the user confirms. Run returns true on every path,
 * including when the key or value is absent or is not a string array.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System;
using SourceTree.Notifications;
using SourceTree.Localisation;
using SRM = SourceTree.Localisation.Messages;
using slf4net;

namespace SourceTree.Configuration
{
    [Export(typeof(IPreFlightCheck))]
    public class WpfSpellCheckerPreFlightCheck : IPreFlightCheck
    {
        static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(IPreFlightCheck));

        [ImportingConstructor]
        public WpfSpellCheckerPreFlightCheck(INotificationsManager notificationsManager)
        {
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
        }

        public INotificationsManager NotificationsManager { get; }

        public bool Run()
        {
            const string dictRegPath = @"SOFTWARE\Microsoft\Spelling\Dictionaries";
            // Opened writable because stale entries may be written back below.
            // Only Windows has the registry and its spelling dictionaries.
            var dictionariesKey = OperatingSystem.IsWindows() ? Registry.CurrentUser.OpenSubKey(dictRegPath, true) : null;
            if (dictionariesKey == null)
            {
                return true;
            }
            var values = dictionariesKey.GetValue("_GLOBAL_");
            if (values == null)
            {
                return true;
            }
            // A multi-string registry value comes back as string[]. A value of any other kind
            // becomes null here and ends the check.
            var globalDictPaths = values as string[];
            if (globalDictPaths == null)
            {
                return true;
            }

            {
                var goodPaths = new List<string>();
                var badPaths = new List<string>();
                foreach (string path in globalDictPaths)
                {
                    // File.Exists is false for empty or whitespace paths, so blank entries end up
                    // in badPaths.
                    if (File.Exists(path))
                    {
                        Logger.Debug("Keeping dictionary reference [{0}]", path);
                        goodPaths.Add(path);
                    }
                    else
                    {
                        Logger.Debug("Removing non-existent dictionary reference [{0}]", path);
                        badPaths.Add(path);
                    }
                }

                if (badPaths.Any())
                {
                    // Example: ["C:\a.dic" (exists), ""] gives badPaths [""]. All of them are
                    // blank, so the value becomes ["C:\a.dic"] with no prompt.
                    if (badPaths.All(p => string.IsNullOrWhiteSpace(p)))
                    {
                        Logger.Debug("Setting dictionary references to empty array");
                        dictionariesKey.SetValue("_GLOBAL_", goodPaths.ToArray());
                    }
                    else
                    {
                        // Blank entries are left out of the list shown to the user.
                        string badPathsStr = string.Join(Environment.NewLine, badPaths.Where(p => !string.IsNullOrWhiteSpace(p)));
                        // The || short-circuits, so no dialog appears when the setting is on. If
                        // the user declines, the registry value is left unchanged.
                        if (Properties.Settings.Default.AutomaticallyCleanUpDictionaryFiles
                            ||
                            NotificationsManager.ShowNotificationDialogWithYesConfirmation(SRM.SpellCheckerError, SRM.SpellCheckerInvalidDictionaries, badPathsStr))
                        {
                            Logger.Debug("Deleting dictionary references [{0}]", badPathsStr);
                            dictionariesKey.SetValue("_GLOBAL_", goodPaths.ToArray());
                        }
                    }
                }
            }

            // Closes the writable key after any write.
            dictionariesKey.Close();
            return true;
        }
    }
}
