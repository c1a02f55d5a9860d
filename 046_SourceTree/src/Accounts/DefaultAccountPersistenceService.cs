/*
 * Reads and writes the account list as indented JSON in the roaming application data folder, and
 * is exported through MEF as the default account persistence service. Loading first copies a file
 * from the local application data folder into the roaming path when only the local one exists,
 * then deserializes the roaming file. A missing file yields an empty list. Each loaded account's
 * host is replaced with the matching host from the host manager. Saving overwrites the roaming
 * file and turns off a legacy loading setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SourceTree.Api.Host;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Accounts
{
    // Exported under both the unnamed contract and the "default" contract name, so importers can
    // ask for either one.
    [Export(typeof(IAccountPersistenceService))]
#pragma warning disable MEF012
    [Export("default", typeof(IAccountPersistenceService))]
#pragma warning restore MEF012
    public class DefaultAccountPersistenceService : IFileBasedAccountPersistenceService
    {
        public const string AccountsFilename = "accounts.json";

        private const string LoadAccountsEnabledSettingName = "DefaultAccountPersistenceServiceLoadEnabled";
        private const string SaveAccountsEnabledSettingName = "DefaultAccountPersistenceServiceSaveEnabled";
        
        /// <summary>
        /// Built once in the constructor and shared by loading and saving; reference preservation
        /// and embedded type names let a list typed by interface come back as concrete account
        /// objects.
        /// </summary>
        private Newtonsoft.Json.JsonSerializer serializer;

        [ImportingConstructor]
        public DefaultAccountPersistenceService([Require] IConfigurationManager configurationManager, [Require] IHostManager hostManager)
        {
            this.ConfigurationManager = configurationManager;
            this.HostManager = hostManager;

            // The local path is only read as a migration source; every save goes to the roaming
            // path.
            this.LocalStorageFilePath = FileHelper.CombinePath(this.ConfigurationManager.ApplicationDataFolder, AccountsFilename);
            this.StorageFilePath = FileHelper.CombinePath(this.ConfigurationManager.RoamingApplicationDataFolder, AccountsFilename);
            this.serializer = Newtonsoft.Json.JsonSerializer.Create(new JsonSerializerSettings
            {
                PreserveReferencesHandling = PreserveReferencesHandling.All,
                Formatting = Formatting.Indented,
                TypeNameHandling = TypeNameHandling.Objects,
                SerializationBinder = new AccountsSerializationBinder()
            });
        }

        /// <summary>
        /// Both flags default to true when the setting is absent; nothing in this class reads them.
        /// </summary>
        public bool LoadAccountsIsEnabled => this.ConfigurationManager.GetSettingValue<bool>(LoadAccountsEnabledSettingName, true);

        public bool SaveAccountsIsEnabled => this.ConfigurationManager.GetSettingValue<bool>(SaveAccountsEnabledSettingName, true);

        public IEnumerable<IAccount> LoadAccounts()
        {
            // v1.x stored accounts file in %LocalAppData%, changed to %AppData% in v2 to allow roaming
            if (FileHelper.FileExists(this.LocalStorageFilePath) && !File.Exists(this.StorageFilePath))
            {
                // Runs only while the roaming file is absent, so an existing roaming file is never
                // replaced by the local one.
                var accounts = LoadFromFile(this.LocalStorageFilePath, this.serializer);

                // save to current storage file path
                this.SaveAccounts(accounts);
            }

            var filePath = this.StorageFilePath;
            Logger.LogDebug("Load Accounts from [{0}]", filePath);
            if (!FileHelper.FileExists(filePath))
            {
                Logger.LogDebug("File [{0}] does not exist.", filePath);
                return new List<IAccount>();
            }

            return LoadFromFile(filePath, this.serializer);
        }

        private List<IAccount> LoadFromFile(string filePath, JsonSerializer jsonSerializer)
        {
            var accounts = new List<IAccount>();

            using (var file = File.OpenText(filePath))
            {
                var loadedAccounts = new List<IAccount>();
                try
                {
                    // A file holding a JSON null deserializes to null, which is replaced by an
                    // empty list.
                    loadedAccounts = (List<IAccount>)jsonSerializer.Deserialize(file, typeof(List<IAccount>)) ?? new List<IAccount>();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Unable to deserialize accounts from [{0}] defaulting to empty and backing up file", filePath);
                    // The bad file stays in place and a copy is made with a year-to-second
                    // timestamp suffix; the method then returns an empty list.
                    File.Copy(filePath, filePath + "." + DateTime.Now.ToString("yyyyMMddHHmmss"));
                }

                this.FixHostInstances(loadedAccounts);

                accounts.AddRange(loadedAccounts);
            }

            return accounts;
        }

        /// <summary>
        /// Deserialization creates new instances of HostInstances for each account. So fix that up to be a real instance
        /// </summary>
        private void FixHostInstances(List<IAccount> accounts)
        {
            foreach (var account in accounts)
            {
                // Hosts are matched by Id; a null host manager or host list, or no matching Id,
                // leaves the account with its deserialized host copy.
                var host = this.HostManager?.Hosts?.FirstOrDefault(h => h.Id.Equals(account.HostInstance.Host?.Id));
                if (host == null)
                {
                    continue;
                }

                account.HostInstance.Host = host;
            }
        }

        public void SaveAccounts(IEnumerable<IAccount> accounts)
        {
            var filePath = this.StorageFilePath;
            Logger.LogDebug("Save Accounts to [{0}]", filePath);
            // CreateText truncates any existing file, so each save rewrites the whole list.
            using (var sw = File.CreateText(filePath))
            {
                this.serializer.Serialize(sw, accounts);
            }

            // When both settings are true, which is their default, the legacy service's loading is
            // switched off after the first save.
            if (this.ConfigurationManager.GetSettingValue<bool>("MigrateAccountsPersistenceToDefault", true) && this.ConfigurationManager.GetSettingValue<bool>("LegacyAccountPersistenceServiceLoadEnabled", true))
            {
                this.ConfigurationManager.SetSettingValue<bool>("LegacyAccountPersistenceServiceLoadEnabled", false);
            }
        }

        public string LocalStorageFilePath { get; }
        public string StorageFilePath { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IHostManager HostManager { get; }
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultAccountPersistenceService));
    }
}
