/*
 * Lets the rest of the program sign a user in to the NordaBex host through a modal browser window,
 * and is exported under both of its interfaces. The constructor stores three required services,
 * and each Login call passes two of them to a new NordaBexRemoteWindow. When the dialog is
 * confirmed, Email and HostInstance are copied from the window's view model, so they only carry a
 * result once Login has returned true.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Interaction;
using SourceTree.Api.Account;
using SourceTree.Host.Nordabex;
using SourceTree.Accounts;
using SourceTree.Web;
using SourceTree.UI.View.Welcome;
using SourceTree.Configuration;

namespace SourceTree.UI.Interaction
{
    [Export(typeof(INordaBexUserInteractionManager))]
    public class NordaBexUserInteractionManager: INordaBexUserInteractionManager, IRemoteHostUserInteractionManager
    {
        [ImportingConstructor]
        public NordaBexUserInteractionManager(IAccountManager accountManager, IConfigurationManager configurationManager, IWebManager webmanager)
        {
            // Each dependency is checked up front, so a missing import fails at construction
            // rather than later at Login.
            if (accountManager == null)
            {
                throw new ArgumentNullException("accountManager");
            }

            if (configurationManager == null)
            {
                throw new ArgumentNullException("configurationManager");
            }

            if (webmanager == null)
            {
                throw new ArgumentNullException("webmanager");
            }

            AccountManager = accountManager;
            ConfigurationManager = configurationManager;
            WebManager = webmanager;
        }

        public IWebManager WebManager { get; }
        public IAccountManager AccountManager { get; }
        public IConfigurationManager ConfigurationManager { get; }

        public bool Login()
        {
            //attempt login
            var remoteWindow = new NordaBexRemoteWindow(ConfigurationManager, WebManager);
            var dialogResult = remoteWindow.ShowDialog();
            // ShowDialog returns a nullable bool, and both null and false count as not signed in;
            // Email and HostInstance then keep whatever they held before.
            if (!dialogResult.HasValue||!dialogResult.Value)
            {
                return false;
            }

            Email = remoteWindow.WindowViewModel.Email;
            HostInstance = remoteWindow.WindowViewModel.HostInstance;
            return true;
        }

        /// <summary>
        /// The identity argument is not used; this overload runs the same dialog as the
        /// parameterless Login.
        /// </summary>
        public bool Login(string identity)
        {
            //attempt login
            return Login();
        }

        public string Email { get; private set; }
        public IHostInstance HostInstance { get; private set; }
    }
}
