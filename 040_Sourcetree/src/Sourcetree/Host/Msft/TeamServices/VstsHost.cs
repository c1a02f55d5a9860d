/*
 * Concrete host registered under the name vsts. It fixes the id and icon name to that constant,
 * takes its display name from the localised labels, and creates VstsHostInstance objects for base
 * URLs. The importing constructor receives the adapter exported as VstsCredentialsAdapter, while
 * the parameterless one leaves both dependencies unset. Help text and the account reminder are
 * returned only for the personal access token scheme, and any other scheme gets empty strings.
 */
using System;
using System.Composition;
using Microsoft.VisualStudio.Services.Common;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Localisation;
using SourceTree.Web;
using Sourcetree.Api.Account.Pat;

namespace Sourcetree.Host.Msft.TeamServices
{
    /// <summary>
    /// Exported under several contracts, including the "vsts" name, so the container can resolve it
    /// as a generic host or by name.
    /// </summary>
    [Export(typeof(IHost))]
    [Export(typeof(IScmHost))]
    [Export("vsts", typeof(IScmHost))]
    public class VstsHost : AbstractMsftHost
    {
        public VstsHost()
        {
        }

        [ImportingConstructorAttribute]
        public VstsHost([Import("VstsCredentialsAdapter")] ICredentialsAdapter<VssBasicCredential> credentialsAdapter, IWebManager webManager)
          : base(credentialsAdapter, webManager)
        {
        }

        /// <summary>
        /// Serves as both Id and IconName and matches the export name on the class.
        /// </summary>
        public const string Name = "vsts";

        public override string Id { get { return Name; } }
        public override string DisplayName => Labels.HostVstsName;

        public override string IconName => Name;

        public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol) =>
            new VstsHostInstance(this, baseUrl, protocol);

        private const string VSTS_Help_AccessToken_Url = "https://docs.microsoft.com/en-us/azure/devops/organizations/accounts/use-personal-access-tokens-to-authenticate?view=azure-devops";

        /// <summary>
        /// For a personal access token scheme, returns the help message paired with a help-page
        /// link; otherwise both values are empty.
        /// </summary>
        public override Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme)
        {
            if (authScheme is PersonalAccessTokenAuthenticationScheme)
            {
                return new Tuple<string, string>(Messages.HelpPersonalAccessToken, VSTS_Help_AccessToken_Url);
            }
            return new Tuple<string, string>(string.Empty, string.Empty);
        }

        public override string GetAzureAccountReminder(IAuthenticationScheme authScheme)
        {
            if (authScheme is PersonalAccessTokenAuthenticationScheme)
            {
                return Messages.AzureAccountReminder;
            }
            return string.Empty;
        }
    }
}
