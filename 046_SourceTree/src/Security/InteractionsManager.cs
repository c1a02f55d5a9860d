/*
 * Shows credential dialogs and stores the secrets entered in them, exported through MEF as the
 * IInteractionsManager implementation. Both prompt methods switch the process to DPI-unaware mode
 * around the modal dialog, restore per-monitor mode afterward, and wrap the result in
 * AuthenticationDetails. SaveSecret builds a storage key from the host and user with a
 * caller-supplied function, then hands the details to the injected secret manager. A failed save
 * is reported through the notifications manager instead of being thrown.
 */
using Sourcetree.Composition;
using System.ComponentModel.Composition;
using SourceTree.Model;
using SourceTree.Shared;
using System;
using SourceTree.Utils;
using Microsoft.Alm.Authentication;
using Microsoft.Alm.Cli;
using SourceTree.Localisation;

namespace SourceTree.Security
{
    [Export(typeof(IInteractionsManager))]
    public class InteractionsManager: IInteractionsManager
    {
        /// <summary>
        /// Each dependency goes through Require.ArgumentNotNull before it is stored.
        /// </summary>
        [ImportingConstructor]
        public InteractionsManager(Notifications.INotificationsManager notificationsManager, [Import("windowscredentialmanager", typeof(ISecretManager))]ISecretManager secretManager)
        {
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;

            Require.ArgumentNotNull(() => secretManager);
            SecretManager = secretManager;
        }

        public Notifications.INotificationsManager NotificationsManager { get; }
        public ISecretManager SecretManager { get; }

        public AuthenticationDetails PromptForUsernameAndSecret(string title, string message)
        {
            // If the prompt throws, the per-monitor restore below is never reached.
            WindowsOSHelper.SetDPIProcessUnaware();
            var cred = DialogFunctions.CredentialPrompt(title, message);
            WindowsOSHelper.SetDPIProcessPerMonitor();

            // A null result gives Success false, with User and Password left unset.
            if (cred == null)
                return new AuthenticationDetails() { Success = false };
            else
            {
                var auth = new AuthenticationDetails()
                {
                    Success = true,
                    User = cred.Username,
                    Password = cred.Password.ToSecureString()
                };

                return auth;
            }
        }

        public AuthenticationDetails PromptForSecret(string username, string title, string message)
        {
            WindowsOSHelper.SetDPIProcessUnaware();
            var cred = DialogFunctions.PasswordPrompt(title, message, username);
            WindowsOSHelper.SetDPIProcessPerMonitor();

            if (cred == null)
                return new AuthenticationDetails() { Success = false };
            else
            {
                var auth = new AuthenticationDetails()
                {
                    Success = true,
                    User = cred.Username,
                    Password = cred.Password.ToSecureString()
                };

                return auth;
            }
        }

        public void SaveSecret(string host, string category, Func<string, string, string> makePersistenceKey, AuthenticationDetails ret)
        {
            try
            {
                // Any exception from the key function or the save is caught below, so callers
                // never see it.
                var persistenceKey = makePersistenceKey(host, ret.User);

                SecretManager.SaveSecretByCategory(category, persistenceKey, ret.User, ret.Password);
            }
            catch (Exception ex)
            {
                // The message includes the host and the full exception text, and the method then
                // returns normally.
                NotificationsManager.ShowErrorDialog(Messages.SavePasswordErrorTitle, string.Format(Messages.SavePasswordErrorMsg, host, ex.FullExceptionMessage()));
            }
        }
    }
}
