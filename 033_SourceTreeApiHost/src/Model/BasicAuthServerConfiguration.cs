/*
 * Builds a credentials server configuration from a host instance's base URL.
 */
using SourceTree.Model;
using System;

namespace SourceTree.Api.Host.Model
{
    public class BasicAuthServerConfiguration : ICredentialsServerConfiguration
    {
        public BasicAuthServerConfiguration(IHostInstance hostInstance)
        {
            Require.ArgumentNotNull<IHostInstance>(() => hostInstance);
            this.BaseUri = hostInstance.BaseUrl;
            this.Domain = new Uri(BaseUri).Host;
        }

        public string Domain { get; }

        public string BaseUri { get; }
    }
}
