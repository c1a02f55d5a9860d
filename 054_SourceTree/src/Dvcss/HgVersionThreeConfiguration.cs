/*
 * Describes a Mercurial installation of major version three: it accepts only version strings
 * beginning with "3", takes the portable download location from a setting with a built-in
 * fallback, lists the extensions to enable and forms credential keys. MEF exports it under the Hg
 * and general DVCS configuration contracts and supplies the configuration manager through the
 * importing constructor.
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
using System.Text;

namespace SourceTree.Dvcss
{
    [Export(typeof(IHgVersionConfiguration))]
    [Export(typeof(IDvcsVersionConfiguration))]
    public class HgVersionThreeConfiguration : IHgVersionConfiguration, IDvcsVersionConfiguration
    {
        #region Constants

        /// <summary>
        /// Embedded into DefaultDownloadUrl, so it has to stay declared above that field to keep
        /// the static initialisation order.
        /// </summary>
        public static readonly string DefaultVersion = "3.7.3114";

        public static readonly string DefaultDownloadUrl =
            $"https://downloads.vendor.example/software/sourcetree/windows/PortableHg_{DefaultVersion}.7z";

        public static readonly Uri DefaultDownloadUri = new Uri(DefaultDownloadUrl);

        #endregion

        #region Member Variables

        private IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// Public cache for CoreExtensions, null until the first read; an outside assignment
        /// replaces what that property returns.
        /// </summary>
        public Dictionary<string, string> Extensions;

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HgVersionThreeConfiguration));

        #endregion

        #region Constructors

        [ImportingConstructor]
        public HgVersionThreeConfiguration(IConfigurationManager configurationManager) {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
        }

        #endregion

        #region Implementation of IDvcsVersionConfiguration

        public string CompatibilityVersion { get { return "3"; } }

        public string DvcsFolderName { get { return ".hg"; } }

        public string ExeFolder{ get { return ".";}}

        public string ExePath { get { return Mercurial.Executable; } }

        /// <summary>
        /// Matches by prefix only: "3.7" and "3" pass, but so does "30.0", while "4.8", null and
        /// whitespace fail. No later-major rule applies here.
        /// </summary>
        public bool IsCompatible(string versionString)
        {
            if (string.IsNullOrWhiteSpace(versionString))
            {
                return false;
            }

            if (!versionString.StartsWith(CompatibilityVersion))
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
                // Looked up on every read; blank values fall back to DefaultDownloadUri, and
                // unparseable ones reach the catch, which logs and falls back too.
                var sourceUrl = ConfigurationManager.GetSettingValue("HgThreePortableInstallUrl", string.Empty);
                try
                {
                    if (!string.IsNullOrWhiteSpace(sourceUrl))
                    {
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
                // The map is filled once; its two script paths come from the manager's application
                // data and extras folders as they stand at first access.
                if (this.Extensions == null) {
                    // Same eight extensions as the version-four configuration; an empty value
                    // means no script path is supplied for that name.
                    this.Extensions = new Dictionary<string, string> {
                        { "rebase", string.Empty },
                        { "transplant", string.Empty },
                        { "hgext.extdiff", string.Empty },
                        { "hgext.fetch", string.Empty },
                        { "hgext.mq", string.Empty },
                        { "hgext.hgflow", FileHelper.CombinePath(ConfigurationManager.ExtrasDirectory, "hgext\\hgflow\\hgflow.py") },
                        { "mercurial_credential_manager", SourceTree.Utils.FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "hg_extras", "mercurial_credential_manager.py") },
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
            // A whitespace-only username is treated as absent, so only the URL remains; otherwise
            // "name@" is prefixed, giving "u@repo-url" for "u" and "repo-url".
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
