/*
 * Registers the single-instance GitLab host under the id "gitlab", whose canonical address is a
 * fixed default URI unless the "GitLabDefaultBaseUrlOveride" setting supplies another. The address
 * is re-read from configuration on every access, and CanonicalDomain and CanonicalUrl are
 * lowercased views of it. GitLabHostInstance reads these for its BaseUrl and Domain.
 * CreateScmInstance discards the supplied base URL, so every instance points at the canonical
 * address.
 */
using System;
using System.Composition;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Host.GitLab
{
    [Export(typeof(IHost))]
    [Export(typeof(ISingleInstanceHost))]
    [Export(typeof(IScmHost))]
    [Export(Name, typeof(IScmHost))]
    public class GitLabHost : AbstractGitLabHost, ISingleInstanceHost
    {
        public const string Name = "gitlab";
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitLabHost));

        /// <summary>
        /// Default canonical address used when no override is configured.
        /// </summary>
        private static readonly Uri Uri = new Uri("https://gitlab.com");


        public GitLabHost() : base()
        { }

        [ImportingConstructor]
        public GitLabHost(IWebManager webManager, 
            ICredentialsAdapter<string> credentialsAdapter,
            IConfigurationManager configurationManager) : base(webManager, credentialsAdapter, configurationManager) { }

        public override string Id => CanonicalName;

        public override string DisplayName => Labels.HostGitLabName;

        public override string IconName => Name;

        public string CanonicalName => Name;

        /// <summary>
        /// Lowercased with the invariant culture, so an override with a mixed-case host still
        /// yields a consistent domain.
        /// </summary>
        public string CanonicalDomain => CanonicalUri.Host.ToLowerInvariant();

        public string CanonicalUrl => CanonicalUri.AbsoluteUri.ToLowerInvariant();

        public Uri CanonicalUri
        {
            get
            {
                var baseUrlOveride = ConfigurationManager.GetSettingValue<string>("GitLabDefaultBaseUrlOveride", string.Empty);
                // A blank or whitespace override falls back to the default; a non-empty value that
                // is not an absolute URI makes the Uri constructor throw UriFormatException on
                // each access.
                return string.IsNullOrWhiteSpace(baseUrlOveride) ? Uri : new Uri(baseUrlOveride);
            }
        }
        
        public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol)
        {
            // The supplied baseUrl is only logged; the new instance takes its URL from the
            // canonical address.
            Logger.LogDebug("Ignoring baseUri [{0}] for singleInstance BitBucket", baseUrl);
            return new GitLabHostInstance(this, protocol);
        }
    }
}
