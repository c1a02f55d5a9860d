/*
 * Instance type created by VstsHost. It asks its host's credentials adapter for the server
 * configuration, passing itself as the instance, and returns null when the host is not a VstsHost,
 * which includes when no host is set.
 */
using System;
using Microsoft.VisualStudio.Services.Common;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Host.Msft.TeamServices
{
    public class VstsHostInstance : AbstractMsftInstance
    {
        public VstsHostInstance()
        {
        }

        public VstsHostInstance(IHost host, Uri baseUri, Protocol protocol)
            : base(host, baseUri.AbsoluteUri, protocol)
        {
        }

        public VstsHostInstance(IHost host, string baseUri, Protocol protocol)
            : base(host, baseUri, protocol)
        {
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            if (Host is VstsHost vstsHost)
                return vstsHost.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);

            return null;
        }
    }
}
