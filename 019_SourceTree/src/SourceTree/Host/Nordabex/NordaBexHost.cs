/*
 * Exposes a single-instance identity host through MEF exports. Its one endpoint comes from the
 * "NordaBexHostBaseUrl" configuration setting, with a fixed fallback address. The importing
 * constructor stores the configuration and web managers. CanonicalUri re-reads the setting on
 * every access, and CanonicalDomain and CanonicalUrl derive lowercase forms from it.
 * CreateIdentityInstance hands out a NordaBexInstance whatever URI is passed, and hashing is keyed
 * on the host name plus the canonical address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Account;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;
using IAccount = SourceTree.Model.IAccount;

namespace SourceTree.Host.Nordabex
{
    /// <summary>
    /// Exported under four contracts, including the named "nordabex" identity contract, so each
    /// import path can resolve this host.
    /// </summary>
    [Export(typeof(IHost))]
    [Export(typeof(ISingleInstanceHost))]
    [Export(typeof(IIdentityHost))]
    [Export("nordabex", typeof(IIdentityHost))]
    public class NordaBexHost : IIdentityHost, IHost, ISingleInstanceHost
    {
        /// <summary>
        /// This value is the canonical name and the host Id, and it is also the prefix of the
        /// string that GetHashCode hashes.
        /// </summary>
        public const string Name = "nordabex";

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NordaBexHost));
        /// <summary>
        /// WPF pack URI of a resource in the theme assembly, returned unchanged as IconName.
        /// </summary>
        private static readonly string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Onboarding/bitbucket@1x.png";

        public NordaBexHost()
        {
        }

        /// <summary>
        /// MEF composition uses this constructor, and both dependencies are required. The checks
        /// run in order, so a null configurationManager is reported even when webManager is also
        /// null.
        /// </summary>
        [ImportingConstructor]
        public NordaBexHost(IConfigurationManager configurationManager, IWebManager webManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException("configurationManager");
            }
            ConfigurationManager = configurationManager;

            if (webManager == null)
            {
                throw new ArgumentNullException("webManager");
            }
            WebManager = webManager;
        }

        #region Properties

        public IConfigurationManager ConfigurationManager { get; }
        public IWebManager WebManager { get; }

        /// <summary>
        /// Read from the web manager on each access, so it reflects whatever user agent that
        /// manager reports at call time.
        /// </summary>
        public string UserAgent => WebManager.ApplicationUserAgent;

        /// <summary>
        /// Resolves through CanonicalName to the constant Name, so the Id is always "nordabex".
        /// </summary>
        public string Id => CanonicalName;

        public IEnumerable<IAuthenticationScheme> SupportedAuthSchemes { get; }

        public string DisplayName => SourceTree.Localisation.Labels.HostNordaBexName;
        public string UsernamePattern { get; }
        public Regex UsernameRegex { get; }
        public string IconName => IconPath;

        #endregion

        #region Message Processing

        public IHostInstance CreateInstance(string url)
        {
            throw new NotImplementedException();
        }

        public IHostInstance CreateInstance(Uri uri)
        {
            throw new NotImplementedException();
        }

        public string CanonicalName => Name;

        /// <summary>
        /// Returns only the host part, lowercased. It throws NullReferenceException when
        /// GetCanonicalUri returned null.
        /// </summary>
        public string CanonicalDomain => CanonicalUri.Host.ToLowerInvariant();

        /// <summary>
        /// Lowercases the whole absolute URI, including any path and query, not just the host.
        /// </summary>
        public string CanonicalUrl => CanonicalUri.AbsoluteUri.ToLowerInvariant();

        /// <summary>
        /// Nothing is cached: each read goes back to the configuration, so a changed setting takes
        /// effect on the next access.
        /// </summary>
        public Uri CanonicalUri => GetCanonicalUri(ConfigurationManager);

        public Task<HostCallResult<bool>> CheckLogin(IAccount account)
        {
            return Task.FromResult(new HostCallResult<bool>(false, false, HttpStatusCode.NotImplemented, new NotImplementedException(), "not yet implemented"));
        }

        public Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret)
        {
            return Task.FromResult(new HostCallResult<bool>(false, false, HttpStatusCode.NotImplemented, new NotImplementedException(), "not yet implemented"));
        }

        /// <summary>
        /// The URI is only logged, because a single-instance host has one endpoint; every call
        /// returns a new NordaBexInstance.
        /// </summary>
        public IIdentityHostInstance CreateIdentityInstance(Uri uri)
        {
            Logger.LogDebug("Ignoring baseUri [{0}] for singleInstance BitBucket", uri);

            return new NordaBexInstance();
        }

        public Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
        {
            return Task.FromResult(new HostCallResult<IUserCredentials>(null, false, HttpStatusCode.NotImplemented, new NotImplementedException(), "not yet implemented"));
        }

        public Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret)
        {
            return Task.FromResult(new HostCallResult<IUserCredentials>(null, false, HttpStatusCode.NotImplemented, new NotImplementedException(), "not yet implemented"));
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return GetHashCode().Equals(obj.GetHashCode());
        }

        /// <summary>
        /// Hashes the string Name followed by the canonical absolute URI, or Name alone when the
        /// setting did not parse. Two hosts reading the same configuration value therefore hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name + (CanonicalUri == null ? string.Empty : CanonicalUri.AbsoluteUri)).GetHashCode();
        }
        #endregion

        /// <summary>
        /// The setting is read with a default, and the return value of Uri.TryCreate is ignored. A
        /// value that is not an absolute URI yields null instead of an exception.
        /// </summary>
        public static Uri GetCanonicalUri(IConfigurationManager configurationManager)
        {
            var url = configurationManager.GetSettingValue<string>("NordaBexHostBaseUrl", "https://id.atlassian.com");
            Uri.TryCreate(url, UriKind.Absolute, out var uri);

            return uri;
        }

        /// <summary>
        /// Unlike GetHashCode, this method does not guard against a null result from
        /// GetCanonicalUri, so an unparsable setting throws NullReferenceException here.
        /// </summary>
        public static string GetCanonicalUrl(IConfigurationManager configurationManager)
        {
            return GetCanonicalUri(configurationManager).AbsoluteUri;
        }
    }
}
