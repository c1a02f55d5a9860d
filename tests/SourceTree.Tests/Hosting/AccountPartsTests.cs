/*
 * Checks account parts composed by HostingFixture. It covers which authentication schemes each
 * host offers, whether a saved basic secret is found again, and how the secret migration
 * pre-flight check behaves. Settings is a DispatchProxy that implements IConfigurationManager in
 * memory. It answers three members and returns null for all others, which lets the migration check
 * run against a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceTree.Accounts;
using SourceTree.Accounts.Windows;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Shared;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    /// <summary>
    /// The "Hosting" collection gives these tests the same HostingFixture instance as the other
    /// hosting tests.
    /// </summary>
    [Collection("Hosting")]
    public class AccountPartsTests
    {
        private readonly HostingFixture _f;

        public AccountPartsTests(HostingFixture f)
        {
            _f = f;
        }

        [Fact]
        public void EverySchemeAHostOffersComesWithAManagerForItsSecret()
        {
            var ui = _f.Exports.GetExportedValue<IAuthenticationUIManager>();
            // Each option is mapped to its scheme name in the order returned. Assert.Equal then
            // checks that order as well as the set.
            string[] Offered(string host) => ui.GetAuthenticationUiOptions(_f.Host(host)).Select(o => o.RemoteHostAuthenticationManager.AuthenticationScheme.Name).ToArray();

            Assert.Equal(new[] { "OAuth", "Basic", "APIToken" }, Offered(Labels.HostBitbucketName));
            Assert.Equal(new[] { "Basic", "PAT" }, Offered(Labels.HostGitHubEnterpriseName));
            Assert.Equal(new[] { "Basic" }, Offered(Labels.HostStashName));
        }

        [Fact]
        public void ABasicAccountFindsTheSecretItsManagerSaved()
        {
            var account = _f.AddAccount(_f.Host(Labels.HostStashName), _f.Url, "keys", "pw");
            Assert.True(_f.Exports.GetExportedValue<IAuthenticationUIManager>().GetAuthenticationManager(account).AccountHasSecret(account));
        }

        /// <summary>
        /// Legacy secrets are DPAPI ciphertext, readable on Windows only: there the one in the file
        /// is copied; elsewhere the file starts empty. Either way the run is recorded, and a second
        /// run leaves the file alone even when it then holds an entry.
        /// </summary>
        [Fact]
        public void LegacySecretsAreMigratedOnceAndTheRunIsRecorded()
        {
            var folder = Path.Combine(Path.GetTempPath(), "st-migration-" + Guid.NewGuid().ToString("N"));
            var passwd = Path.Combine(folder, "passwd");
            Directory.CreateDirectory(folder);
            // The empty passwd file exists on every platform, so the check has a file to look at
            // even where nothing is written into it.
            File.WriteAllText(passwd, "");
            if (OperatingSystem.IsWindows()) AuthenticationHelper.SetPassword(folder, "mig@legacy.example", "old".ToSecureString());
            // The file's write time is moved far ahead here, and further ahead before the second
            // run, so its timestamp differs between the two runs.
            File.SetLastWriteTime(passwd, DateTime.Now.AddYears(50));
            // The proxy is typed as the interface, so it is cast through object to reach Folder
            // and Values.
            var configuration = DispatchProxy.Create<IConfigurationManager, Settings>();
            ((Settings)(object)configuration).Folder = folder;
            var check = new SecretMigrationPreFlightCheck(_f.Secrets, configuration);

            Assert.Contains(_f.Exports.GetExportedValues<IPreFlightCheck>(), c => c is SecretMigrationPreFlightCheck);
            Assert.True(check.Run());
            // The first run records DoneSettingName as true in the proxy's Values.
            Assert.Equal(true, ((Settings)(object)configuration).Values[SecretMigrationPreFlightCheck.DoneSettingName]);
            if (OperatingSystem.IsWindows()) Assert.Equal("old", _f.Secrets.ReadSecret("mig@legacy.example").ToUnsecureString());

            // The second run sees a changed file holding an entry. That entry is not copied,
            // because the first run's record makes the check leave the file alone.
            File.WriteAllLines(passwd, new[] { "again@legacy.example", "AQIDBA==" });
            File.SetLastWriteTime(passwd, DateTime.Now.AddYears(60));
            Assert.True(check.Run());
            Assert.Null(_f.Secrets.ReadSecret("again@legacy.example"));
        }

        public class Settings : DispatchProxy
        {
            public string Folder;
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            /// <summary>
            /// Property getters reach Invoke under their accessor name, such as
            /// get_ApplicationDataFolder.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "get_ApplicationDataFolder": return Folder;
                    // Returns the stored value, or the caller's default from args[1] when the key
                    // was never set.
                    case "GetSettingValue": return Values.TryGetValue((string)args[0], out var v) ? v : args[1];
                    case "SetSettingValue": Values[(string)args[0]] = args[1]; return null;
                    default: return null;
                }
            }
        }
    }
}
