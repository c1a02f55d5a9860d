/*
 * Describes a Mercurial installation of major version four or later: which version strings it
 * accepts, where the portable build is downloaded from, which extensions to enable and how
 * credential keys are formed. MEF exports it under the Hg and general DVCS contracts plus the
 * named "DefaultEmbeddedVersion" contract, and supplies the configuration manager through the
 * importing constructor. DownloadUrl consults that manager on every read, while CoreExtensions
 * reads it once and caches the map.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Cryptography;
using System.Text;

namespace SourceTree.Dvcss
{
    [Export(typeof(IHgVersionConfiguration))]
    [Export("DefaultEmbeddedVersion", typeof(IHgVersionConfiguration))]
    [Export(typeof(IDvcsVersionConfiguration))]
    public class HgVersionFourConfiguration : IHgVersionConfiguration, IDvcsVersionConfiguration
    {
        /// <summary>
        /// Static initialisers run in textual order, so this must stay above DefaultDownloadUrl,
        /// which embeds it in the archive name.
        /// </summary>
        public static readonly string DefaultVersion = "4.8.1";

        public static readonly string DefaultDownloadUrl = $"https://product-downloads.vendor.example/software/sourcetree/windows/PortableHg_{DefaultVersion}.7z";

        public static readonly Uri DefaultDownloadUri = new Uri(DefaultDownloadUrl);

        #region Member Variables

        private IConfigurationManager ConfigurationManager { get; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HgVersionFourConfiguration));

        /// <summary>
        /// Cache behind CoreExtensions: null until the first read. Because it is public, any map
        /// assigned here is what CoreExtensions then returns.
        /// </summary>
        public Dictionary<string, string> Extensions;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public HgVersionFourConfiguration(IConfigurationManager configurationManager) {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
        }

        #endregion

        #region Implementation of IDvcsVersionConfiguration

        public string CompatibilityVersion { get { return "4"; } }

        public string DvcsFolderName { get { return ".hg"; } }

        public string ExeFolder{ get { return ".";}}

        public string ExePath { get { return Mercurial.Executable; } }

        /// <summary>
        /// Any version string starting with "4" is accepted, including "40.1", and so is any later
        /// major version (the newest configuration serves them). Null, empty and whitespace input
        /// give false.
        /// </summary>
        public bool IsCompatible(string versionString)
        {
            if (string.IsNullOrWhiteSpace(versionString))
            {
                return false;
            }

            // A string passes when it begins with "4", or when it parses as a Version whose major
            // part is above 4. For example, "5.0" passes through the parse, "5" fails because
            // Version.TryParse needs at least two components, and "3.9" fails both tests.
            if (!versionString.StartsWith(CompatibilityVersion)
                && !(Version.TryParse(versionString, out var version) && version.Major > 4))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The base URL to where the portable version can be download from.
        /// </summary>
        public Uri DownloadUrl
        {
            get
            {
                // Read on every access, so a changed setting applies without a new instance; a
                // missing setting yields the empty default.
                var sourceUrl = ConfigurationManager.GetSettingValue("HgThreePortableInstallUrl", string.Empty);
                try
                {
                    if (!string.IsNullOrWhiteSpace(sourceUrl))
                    {
                        // A relative or malformed value makes the Uri constructor throw, and the
                        // catch below turns that into the default.
                        return new Uri(sourceUrl);
                    }

                    return DefaultDownloadUri;
                }
                catch (Exception ex)
                {
                    Logger.LogError($"Unable to hg load download uri for [${sourceUrl}] defaulting to [${DefaultDownloadUri}]", ex);
                    return DefaultDownloadUri;
                }
            }
        }

        public string CommandPrompt { get { return @"\cmd.exe"; } }


        public Dictionary<string, string> CoreExtensions {
            get {
                // Built on the first read only; the two script paths are resolved from the
                // manager's folders at that moment and not recomputed later.
                if (this.Extensions == null) {
                    this.Extensions = new Dictionary<string, string> {
                        { "mercurial_credential_manager", SourceTree.Utils.FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "hg_extras", "mercurial_credential_manager.py") },
                        { "rebase", string.Empty },
                        { "transplant", string.Empty },
                        { "hgext.extdiff", string.Empty },
                        { "hgext.fetch", string.Empty },
                        { "hgext.mq", string.Empty },
                        { "hgext.hgflow", FileHelper.CombinePath(ConfigurationManager.ExtrasDirectory, "hgext\\hgflow\\hgflow.py") },
                        { "shelve", string.Empty }
                    };
                }

                return this.Extensions;
            }
        }


        public string CredentialsCategory { get { return string.Empty; } }

        public string GetCredentialsKey(string hostname, string username, string url)
        {
            var builder = new StringBuilder();
            // The key is "username@" followed by the URL, or the URL alone when the username is
            // null, empty or whitespace; username "u" and URL "repo-url" give "u@repo-url".
            if (!string.IsNullOrWhiteSpace(username))
            {
                builder.Append(string.Format("{0}@", username));
            }

            builder.Append(url);

            return builder.ToString();
        }

        #endregion
    }
}
