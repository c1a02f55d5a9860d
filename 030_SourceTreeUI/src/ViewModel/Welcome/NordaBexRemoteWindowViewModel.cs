/*
 * Backs the browser window used to sign in to NordaBex. It builds the login address from the
 * host's base URL, and when the browser reaches the profile page it reads the user's email from
 * that page and closes the dialog as a success. Email and DialogResult are the results the caller
 * reads: DialogResult becomes true only after a valid email is found, and Cancel sets it to false.
 */
using System;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using mshtml;
using SourceTree.Api.Host;
using SourceTree.Configuration;
using SourceTree.Host.Nordabex;
using SourceTree.Logging;
using SourceTree.UI.Native;
using SourceTree.Web;
using SourceTree.ViewModel.Utils;
using System.Windows.Controls;


namespace SourceTree.UI.ViewModel.Welcome
{
    public class NordaBexRemoteWindowViewModel: CommandSink
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NordaBexStageViewModel));
        
        public NordaBexRemoteWindowViewModel(IConfigurationManager configurationManager, IWebManager webManager)
        {
            HostInstance=new NordaBexInstance(new NordaBexHost(configurationManager, webManager));

            BrowserMethods.SuppressCookiePersistence();
        }

        private bool? _dialogResult;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }

        public string Email { get; private set; }

        public IHostInstance HostInstance { get; set; }

        /// <summary>
        /// The continue parameter carries TargetUrl, so a successful login redirects to the profile
        /// page. The login path is relative while TargetUrl starts with a slash, so a BaseUrl that
        /// has a path keeps that path for the login page, but the profile page resolves at the host
        /// root.
        /// </summary>
        public Uri SourceUri => new Uri(new Uri(HostInstance.BaseUrl), "login?application=sourcetree&continue="+TargetUrl);

        public string TargetUrl => new Uri(new Uri(HostInstance.BaseUrl), "/profile/profile.action").AbsoluteUri; 

        #region "Commands"

        protected void Cancel()
        {
            DialogResult = false;
        }

        public void ExtractIdentity(WebBrowser browser)
        {
            if (browser == null)
            {
                return;
            }

            if(browser.Source==null)
            {
                return;
            }
            
            var url = browser.Source.AbsoluteUri;
            Logger.LogDebug(url);

            // Only an exact, case-insensitive match with TargetUrl counts, so the login form and
            // any redirect pages leave the dialog open.
            if (!TargetUrl.Equals(url, StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.LogDebug("Currently loaded Url [{1}] does not match target [{0}], do not close dialog as a success", TargetUrl, url);
                return;
            }

            var htmlDoc =  browser.Document as HTMLDocument;
            if (htmlDoc == null)
            {
                Logger.LogDebug("Unable to get HTML Document from browser.");
                return;
            }

            ExtractIdentity(htmlDoc);
        }
        private void ExtractIdentity(HTMLDocument htmlDoc)
        {
            // The address is read from an element with id email; a missing element or invalid text
            // leaves Email and DialogResult unchanged.
            var emailElement = htmlDoc.getElementById("email");
            if (emailElement == null)
            {
                Logger.LogDebug("Unable to locate email element in Html Document.");
                return;
            }

            string email = emailElement.innerText;
            if (!IsValidEmail(email))
            {
                Logger.LogDebug("Located email is not valid [{0}]", email);
                return;
            }


            Email = email;
            DialogResult = true;
        }

        /// <summary>
        /// MailAddress throws on malformed input. The Address comparison also rejects text that
        /// parses only with extra parts, such as a display name with the address in angle brackets,
        /// because Address then holds just the bare address.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return (addr.Address == email);
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
