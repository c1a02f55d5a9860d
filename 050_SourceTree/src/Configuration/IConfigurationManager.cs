/*
 * Contract for the application's settings store. It exposes the data, install and tool folders,
 * and typed persistent settings that can be read, written, saved and reloaded as a whole. It also
 * holds a separate set of named temporary values that can be cleared together. Setting changes are
 * reported through a PropertyChanged-style event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SourceTree.Api.Utils;

namespace SourceTree.Configuration
{
    [ExperimentalApi]
    public interface IConfigurationManager
    {
        /// <summary>
        /// Handlers get the standard PropertyChangedEventArgs shape from
        /// PropertyChangedEventHandler.
        /// </summary>
        event PropertyChangedEventHandler OnSettingChanged;

        string ApplicationDataFolder { get; }

        string RoamingApplicationDataFolder { get; }

        string LicenseFilePath { get; }

        string CustomDictionaryFilePath { get; }

        string DataFolder { get; }

        string RoamingDataFolder { get; }

        string AtlassianDataFolder { get; }

        string RoamingAtlassianDataFolder { get; }

        string SourceTreeDataFolder { get; }

        string RoamingSourceTreeDataFolder { get; }

        string InstallationFolder { get; }

        bool IsPortable { get; }

        string PortableDataFolderOverride { get; }

        Version HostVersion { get; }

        //
        // Summary:
        //     Save all pending changes to disk file if there is any
        void SaveSettings();

        //
        // Summary:
        //     Reload of all app config settings
        void ReloadSettings();

        /// <summary>
        /// Typed read of a named setting, where defaultValue is the fallback the caller supplies.
        /// </summary>
        T GetSettingValue<T>(string settingName, T defaultValue);

        /// <summary>
        /// Same read, with an extra caller predicate over a value of type T.
        /// </summary>
        T GetSettingValue<T>(string settingName, T defaultValue, Func<T, bool> returnDefaultValueTest);

        void SetSettingValue<T>(string settingName, T value);

        /// <summary>
        /// Returns two string-to-string maps as a pair, told apart only by position (Item1, Item2).
        /// </summary>
        Tuple<Dictionary<string, string>, Dictionary<string, string>> GetAllSettings();

        void ClearTempValues();

        /// <summary>
        /// Temporary values are keyed by name and typed by T, and are separate from the persistent
        /// settings read above.
        /// </summary>
        T GetTempValue<T>(string name);

        void SetTempValue<T>(string name, T value);

        #region Directories

        string ToolsDirectory { get; }

        string ExtrasDirectory { get; }

        string PuttyDirectory { get; }

        string AskpassPath { get; }

        string HomeDirectory { get; }

        #endregion
    }
}
