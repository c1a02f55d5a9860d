/*
 * Copies saved host and username passwords from the legacy store in the application data folder
 * into the secret manager imported as "windowscredentialmanager", running once as an exported
 * pre-flight check. Every return path of Run yields true. It does nothing when either dependency
 * is missing or the done setting is already true. Existing secrets in the new manager are never
 * overwritten. After migrating, or when nothing is found, MarkAsDone persists the flag so later
 * runs exit early.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using SourceTree.Configuration;
using SourceTree.Security;
using SourceTree.Shared;

namespace SourceTree.Accounts.Windows
{
    [Export(typeof(IPreFlightCheck))]
    public class SecretMigrationPreFlightCheck : IPreFlightCheck
    {
        private static readonly slf4net.ILogger Logger =
            slf4net.LoggerFactory.GetLogger(typeof(SecretMigrationPreFlightCheck));

        /// <summary>
        /// Configuration key whose true value means migration has completed.
        /// </summary>
        public static readonly string DoneSettingName = "WindowsCredentialsManagerSecretMigrationDone";

        private readonly ISecretManager _newSecretManager;
        private readonly IConfigurationManager _configurationManager;

        /// <summary>
        /// AllowDefault lets either import be null when no matching export exists, which Run checks
        /// before use.
        /// </summary>
        [ImportingConstructor]
        public SecretMigrationPreFlightCheck([Import("windowscredentialmanager", typeof (ISecretManager), AllowDefault = true)] ISecretManager newSecretManager,
            [Import(AllowDefault = true)] IConfigurationManager configurationManager)
        {
            _newSecretManager = newSecretManager;
            _configurationManager = configurationManager;
        }

        public bool Run()
        {
            if (_configurationManager == null)
            {
                Logger.Debug("No configurationmanager defined, so do nothing");
                return true;
            }

            // if we are already done, then exit
            if (_configurationManager.GetSettingValue(DoneSettingName, false))
            {
                Logger.Debug("Migration has already been run, so do nothing");
                return true;
            }

            // The done flag is only set after this check, so a missing secret manager leaves
            // migration pending for a later run.
            if (_newSecretManager == null)
            {
                Logger.Debug("No secretmanager defined, so do nothing");
                return true;
            }

            var availablePasswords = AuthenticationHelper.GetSavedPasswordsAvailable(_configurationManager.ApplicationDataFolder);
            // Reuses the sequence when it is already an array, so Any and foreach do not enumerate
            // it twice.
            var listOfPasswordInfo = availablePasswords as HostUsernameDetails[] ?? availablePasswords.ToArray();
            
            if (!listOfPasswordInfo.Any())
            {
                Logger.Debug("No legacy credentials, so do nothing");
                
                // if there are no credentials to migrate, then we can safely mark this as done and not do anything
                MarkAsDone();
                return true;
            }

            // loop over all the saved values
            foreach (var info in listOfPasswordInfo)
            {
                string hostUserPasswordKey = AuthenticationHelper.MakeHostUserPasswordKey(info.Host, info.Username);
                // The legacy password is read even when the key turns out to be skipped below.
                SecureString secret = AuthenticationHelper.GetPassword(_configurationManager.ApplicationDataFolder, hostUserPasswordKey);

                // look in the new secret manager first
                if (_newSecretManager.ReadSecret(hostUserPasswordKey) != null)
                {
                    Logger.Debug("Password for [{0}] already exists in new secret manager, skip migration", hostUserPasswordKey);
                }
                else
                {
                    _newSecretManager.SaveSecret(hostUserPasswordKey, secret);
                    Logger.Debug("Password for [{0}] migrated", hostUserPasswordKey);
                }
            }

            MarkAsDone();    

            return true;
        }

        /// <summary>
        /// Callers reach this only after the null check on _configurationManager; saving right away
        /// persists the flag.
        /// </summary>
        private void MarkAsDone()
        {
            _configurationManager.SetSettingValue(DoneSettingName, true);
            _configurationManager.SaveSettings();
        }
    }
}
