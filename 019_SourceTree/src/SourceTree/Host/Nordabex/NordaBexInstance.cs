/*
 * Represents the one endpoint of a single-instance identity host. It stores an IHost and answers
 * BaseUrl and Domain by casting that host to ISingleInstanceHost and reading its canonical values.
 * Writes to BaseUrl are only logged, and every secret-key query returns an empty list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;

namespace SourceTree.Host.Nordabex
{
    public class NordaBexInstance : AbstractHostInstance, IIdentityHostInstance
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NordaBexInstance));

        public NordaBexInstance()
        {
        }

        /// <summary>
        /// Require.ArgumentNotNull rejects a null host. The parameterless constructor leaves Host
        /// unset.
        /// </summary>
        public NordaBexInstance(IHost host)
        {
            Require.ArgumentNotNull(() => host);
            Host = host;
        }

        #region Cloning

        /// <summary>
        /// The clone shares the same Host reference. BaseUrl needs no copying because it is always
        /// read from the host.
        /// </summary>
        public override object Clone()
        {
            return new NordaBexInstance(Host);
        }

        #endregion

        #region Properties

        public override IHost Host { get; set; }

        /// <summary>
        /// This is a direct cast, so a Host that lacks ISingleInstanceHost throws
        /// InvalidCastException on the first BaseUrl or Domain read.
        /// </summary>
        private ISingleInstanceHost SingleInstanceHost => (ISingleInstanceHost) Host;

        public override string BaseUrl
        {
            get { return SingleInstanceHost.CanonicalUrl; }
            // The value is discarded, so BaseUrl always follows the host's canonical URL.
            set { Logger.LogDebug("Attempt to set BaseUrl as [{0}] for Bitbucket single instance, ignored.", value); }
        }

        public override string Domain => SingleInstanceHost.CanonicalDomain;

        /// <summary>
        /// A new empty list is built on every read.
        /// </summary>
        public IEnumerable<string> SecretKeys => new List<string>();

        #endregion

        #region Methods

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            throw new NotImplementedException();
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return GetHashCode().Equals(obj.GetHashCode());
        }

        public override int GetHashCode()
        {
            // Concatenates the host's hash with BaseUrl and hashes the result. For example, hash
            // 42 and URL u give the hash of "42u". A null Host throws here.
            return (Host.GetHashCode() + BaseUrl).GetHashCode();
        }

        public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
        {
            return new List<Tuple<string, string>>();
        }

        public override IEnumerable<string> SecretCategories()
        {
            return new List<string>();
        }
        #endregion
    }
}
