/*
 * Reads, writes, saves and reloads the application's settings store (Properties.Settings.Default),
 * and works out the local, roaming and install-relative folders the program uses. Setting reads
 * fall back to a caller-supplied default on any exception. Writes, saves and reloads log their
 * failures instead of throwing. The portability flag and folder override are settings themselves,
 * and they decide where ApplicationDataFolder points; the license and dictionary paths are built
 * from that folder. A separate in-memory dictionary holds temporary values that are never written
 * to the settings store.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using SourceTree.Utils;

namespace SourceTree.Configuration
{
    [Export(typeof(IConfigurationManager))]
    public class DefaultConfigurationManager : IConfigurationManager
    {
        public static readonly string PortabilitySettingName = "IsPortable";
        public static readonly string PortableDataFolderOverrideSettingName = "PortableDataFolder";

        private static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(DefaultConfigurationManager));

        /// <summary>
        /// A new Version object is built on each read, and its value is fixed rather than taken
        /// from the assembly.
        /// </summary>
        public Version HostVersion => new Version("2.5.4.0");

        /// <summary>
        /// Raised by the settings themselves whenever a value is set.
        /// </summary>
        public event PropertyChangedEventHandler OnSettingChanged
        {
            // Subscribers attach straight to the settings object, so the sender they receive is
            // that object, and sets made directly on it also raise the event, not only those made
            // through SetSettingValue.
            add => Properties.Settings.Default.PropertyChanged += value;
            remove => Properties.Settings.Default.PropertyChanged -= value;
        }

        /// <summary>
        /// An exception is logged at debug level and not rethrown, so callers get no signal that
        /// the save failed; ReloadSettings treats failures the same way.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                Properties.Settings.Default.Save();
                Logger.Debug("Saved settings");
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error saving settings");
            }
        }

        public void ReloadSettings()
        {
            try
            {
                Properties.Settings.Default.Reload();
                Logger.Debug("Reloaded settings");
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Error reloading settings");
            }
        }

        /// <summary>
        /// Returns the stored value cast to T, or defaultValue when the name is unknown or the cast
        /// throws; for example, reading an int setting as bool hits the catch and returns
        /// defaultValue.
        /// </summary>
        public T GetSettingValue<T>(string settingName, T defaultValue)
        {
            try
            {
                return (T)Properties.Settings.Default[settingName];
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Attempted to read setting [{0}] failed. Returning default value [{1}]", settingName, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Also returns defaultValue when the test returns true for the stored value; passing
        /// string.IsNullOrEmpty, for example, turns a stored empty string into the default.
        /// </summary>
        public T GetSettingValue<T>(string settingName, T defaultValue, Func<T, bool> returnDefaultValueTest)
        {
            try
            {
                var value = (T)Properties.Settings.Default[settingName];
                if (returnDefaultValueTest(value))
                {
                    Logger.Debug("Attempted to read setting [{0}], gave null value. Returning default value [{1}]", settingName, defaultValue);
                    return defaultValue;
                }
                return value;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Attempted to read setting [{0}] failed. Returning default value [{1}]", settingName, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Changes only the in-memory value, and nothing is persisted until SaveSettings runs. An
        /// unknown name or a value of the wrong type is logged and ignored.
        /// </summary>
        public void SetSettingValue<T>(string settingName, T value)
        {
            try
            {
                Properties.Settings.Default[settingName] = value;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Attempted to store setting [{0}] as [{1}] failed.", settingName, value);
            }
        }

        /// <summary>
        /// Returns each setting as text, with read-only ones in Item1 and writable ones in Item2. A
        /// null value becomes an empty string, and a StringCollection is joined with commas, so
        /// {"a","b"} becomes "a,b". Any exception while building either dictionary yields a pair of
        /// empty dictionaries instead.
        /// </summary>
        public Tuple<Dictionary<string, string>, Dictionary<string, string>> GetAllSettings()
        {
            try
            {
                var properties = Properties.Settings.Default.Properties
                                                            .Cast<SettingsProperty>()
                                                            .Where(c => c != null)
                                                            .ToList();

                var readOnlyProperties = properties.Where(c => c.IsReadOnly)
                                                   .ToDictionary(k => k.Name, property =>
                                                   {
                                                       var value = Properties.Settings.Default[property.Name];
                                                       if (value == null)
                                                       {
                                                           return string.Empty;
                                                       }

                                                       return value is StringCollection
                                                                  ? string.Join(",", (value as StringCollection).Cast<string>())
                                                                  : value.ToString();
                                                   });

                var readWriteProperties = properties.Where(c => !c.IsReadOnly)
                                                    .ToDictionary(k => k.Name, property =>
                                                   {
                                                       var value = Properties.Settings.Default[property.Name];
                                                       if (value == null)
                                                       {
                                                           return string.Empty;
                                                       }

                                                       return value is StringCollection
                                                                  ? string.Join(",", (value as StringCollection).Cast<string>())
                                                                  : value.ToString();
                                                   });
                return new Tuple<Dictionary<string, string>, Dictionary<string, string>>(readOnlyProperties, readWriteProperties);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to generate collection of settings.");
            }

            return new Tuple<Dictionary<string, string>, Dictionary<string, string>>(new Dictionary<string, string>(),
                                                                                     new Dictionary<string, string>());
        }

        /// <summary>
        /// Null means the path is computed from SourceTreeDataFolder on the next read.
        /// </summary>
        private string _appDataFolder;
        public string ApplicationDataFolder
        {
            // The first read fixes the path, so later changes to the portability settings have no
            // effect until null is assigned. The directory is created on any read that finds it
            // missing.
            get
            {
                if (_appDataFolder == null)
                {
                    _appDataFolder = SourceTreeDataFolder;
                }

                if (!Directory.Exists(_appDataFolder))
                {
                    Directory.CreateDirectory(_appDataFolder);
                }

                return _appDataFolder;
            }
            // A value set here is used as is and created on the next read; assigning null makes
            // the next read recompute it.
            set => _appDataFolder = value;
        }

        public string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public string RoamingApplicationDataFolder
        {
            get
            {
                Directory.CreateDirectory(RoamingSourceTreeDataFolder);
                return RoamingSourceTreeDataFolder;
            }
        }

        public string RoamingDataFolder => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public string RoamingAtlassianDataFolder => Path.Combine(RoamingDataFolder, "Atlassian");

        public string RoamingSourceTreeDataFolder => Path.Combine(RoamingAtlassianDataFolder, "SourceTree");

        public string ToolsDirectory => InstallationHelper.ToolsDirectory;

        public string ExtrasDirectory => InstallationHelper.ExtrasDirectory;

        public string PuttyDirectory => InstallationHelper.PuttyDirectory;

        public string AskpassPath => InstallationHelper.AskpassPath;

        public string HomeDirectory => InstallationHelper.GetHomeDirectory();

        public string AtlassianDataFolder => Path.Combine(DataFolder, "Atlassian");

        /// <summary>
        /// When not portable, the folder sits under the local application data folder. When
        /// portable, the override is combined with the install folder: a relative override such as
        /// the default lands beside the executable, while one that expands to a rooted path
        /// replaces the install folder entirely, because Path.Combine returns a rooted second
        /// argument unchanged.
        /// </summary>
        public string SourceTreeDataFolder
        {
            get
            {
                if (!IsPortable)
                {
                    return Path.Combine(AtlassianDataFolder, "SourceTree");
                }

                return Path.Combine(InstallationFolder, PortableDataFolderOverride);
            }
        }

        public string InstallationFolder => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public bool IsPortable => GetSettingValue(PortabilitySettingName, false);

        /// <summary>
        /// Environment variables in the override, such as %LOCALAPPDATA%, are expanded before use.
        /// </summary>
        public string PortableDataFolderOverride => Environment.ExpandEnvironmentVariables(GetSettingValue(PortableDataFolderOverrideSettingName,
                                                                                                            @"AppData\Local\Atlassian\SourceTree"));

        private ConcurrentDictionary<string, object> tempValues = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Swaps in a fresh dictionary rather than clearing the existing one.
        /// </summary>
        public void ClearTempValues()
        {
            tempValues = new ConcurrentDictionary<string, object>();
        }

        /// <summary>
        /// A missing name leaves value null. For a reference T this returns null. For a value type
        /// such as int the cast throws, is logged, and default(T) (0) is returned. A stored value
        /// of another type takes the same logged path.
        /// </summary>
        public T GetTempValue<T>(string name)
        {
            tempValues.TryGetValue(name, out var value);

            try
            {
                return (T)value;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Unable to cast [{0}] to [{1}] for [{2}]", value, typeof(T), name);
            }

            return default(T);
        }

        /// <summary>
        /// TryAdd never overwrites: if the name already exists, the old value stays and the attempt
        /// is only logged, so a value can be replaced only after ClearTempValues.
        /// </summary>
        public void SetTempValue<T>(string name, T value)
        {
            if (!tempValues.TryAdd(name, value))
            {
                Logger.Debug("Unable to set [{0}] to [{1}]", name, value);
            }
        }

        /// <summary>
        /// Reading this path creates ApplicationDataFolder if needed, through that property's
        /// getter.
        /// </summary>
        public string LicenseFilePath => Path.Combine(ApplicationDataFolder, "sourcetree.license");

        public string CustomDictionaryFilePath => Path.Combine(ApplicationDataFolder, "dictionary.lex");
    }
}
