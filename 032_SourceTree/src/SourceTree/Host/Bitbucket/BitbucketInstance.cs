/*
 * Represents the single Bitbucket host instance, whose base URL and domain come from the host's
 * canonical values rather than from anything set on the instance. It lists the secret categories
 * and keys that hold an account's secrets, one each for Git, Mercurial and the REST category.
 * Credential server configuration lookups are handed on to the host's credentials adapter.
 * Equality compares hash codes built from the host, base URL and protocol.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;

namespace SourceTree.Host.Bitbucket
{
    public class BitbucketInstance : AbstractHostInstance, IScmHostInstance
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketInstance));

        public BitbucketInstance() { }

        /// <summary>
        /// Instances created from a host alone use HTTPS.
        /// </summary>
        public BitbucketInstance(IHost host)
            : this(host, Protocol.HTTPS) { }

        public BitbucketInstance(IHost host, Protocol protocol)
        {
            Require.ArgumentNotNull(() => host);
            Host = host;
            Protocol = protocol;
        }

        /// <summary>
        /// Cast on every access, so Host must implement ISingleInstanceHost or BaseUrl and Domain
        /// throw InvalidCastException.
        /// </summary>
        private ISingleInstanceHost SingleInstanceHost
        {
            get { return (ISingleInstanceHost)Host; }
        }

        public override IHost Host { get; set; }

        public override string BaseUrl
        {
            get { return SingleInstanceHost.CanonicalUrl; }
            // The setter only logs and discards the value; the URL always comes from the host's
            // canonical URL.
            set { Logger.LogDebug("Attempt to set BaseUrl as [{0}] for Bitbucket single instance, ignored.", value); }
        }

        public override string Domain
        {
            get { return SingleInstanceHost.CanonicalDomain; }
        }

        /// <summary>
        /// Keys come in the order Git, Mercurial, REST, each built from the same username and
        /// canonical base URL.
        /// </summary>
        public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
        {
            var keys = new List<Tuple<string, string>>();
            keys.Add(GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(username, BaseUrl));
            keys.Add(MercurialCredentialManagerHelper.GenerateCredentialsCategoryAndKey(username, BaseUrl));
            keys.Add(base.GenerateCredentialsCategoryAndKey(username, BaseUrl));
            return keys;
        }

        public override IEnumerable<string> SecretCategories()
        {
            var categories = new List<string>();
            categories.Add(GitCredentialManagerHelper.WindowsCredentialManagerCategory);
            categories.Add(MercurialCredentialManagerHelper.WindowsCredentialManagerCategory);
            categories.Add(RestCredentialsCategory);
            return categories;
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(
            Web.IAuthenticationScheme authenticationScheme)
        {
            // The as-cast gives null for any host that is not a BitbucketHost, so this lookup
            // needs a BitbucketHost.
            var host = Host as BitbucketHost;
            return host.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);
        }

        public IEnumerable<string> Projects { get; set; }

        public Protocol Protocol { get; set; }

        public override object Clone()
        {
            // The clone keeps host and protocol only; Projects is not copied.
            return new BitbucketInstance(Host, Protocol);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Decided by hash code alone: any object whose GetHashCode matches compares equal,
            // whatever its type.
            return GetHashCode().Equals(obj.GetHashCode());
        }

        public override int GetHashCode()
        {
            // Concatenates the host's hash, the base URL and the protocol's enum name, for example
            // "42" + BaseUrl + "HTTPS", then hashes that string; Projects plays no part.
            return (Host.GetHashCode() + BaseUrl + Protocol).GetHashCode();
        }
    }
}
