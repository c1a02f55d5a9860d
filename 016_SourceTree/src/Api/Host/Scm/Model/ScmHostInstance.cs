/*
 * Defines the clone protocol enum, the SCM host instance interface and its default implementation.
 * Protocol serializes to JSON as "HTTPS" or "SSH" through StringEnumConverter and the EnumMember
 * values, and HTTPS is the zero default. ScmHostInstance binds a host, base URL and protocol; it
 * derives its domain from the base URL, returns basic-auth server configuration for every scheme,
 * and reports no secret keys or categories.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using SourceTree.Shared;
using SourceTree.Model;
using SourceTree.Web;
using SourceTree.Api.Host.Model;

namespace SourceTree.Api.Host.Scm.Model
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Protocol
    {
        // HTTPS (default) -> 0
        [System.Runtime.Serialization.EnumMember (Value = "HTTPS")]
        HTTPS, 
        
        // SSH -> 1
        [System.Runtime.Serialization.EnumMember (Value = "SSH")]
        SSH
    }
}

namespace SourceTree.Api.Host.Scm
{
    public interface IScmHostInstance : IHostInstance, ICloneable
    {
        [JsonProperty]
        Model.Protocol Protocol { get; }

        IEnumerable<string> Projects { get; set; }
    }
}

namespace SourceTree.Api.Host.Scm.Model
{
    public class ScmHostInstance : AbstractHostInstance, IScmHostInstance
    {
        public ScmHostInstance()
        {
        }
        
        public ScmHostInstance(IHost host, Uri baseUri, Protocol protocol)
            : this(host, baseUri.AbsoluteUri, protocol)
        {
        }
        
        public ScmHostInstance(IHost host, string baseUrl, Protocol protocol)
        {
            Host = host;
            BaseUrl = baseUrl;
            Protocol = protocol;
        }

        public override IHost Host { get; set; }

        public override string BaseUrl { get; set; }

        public IEnumerable<string> Projects { get; set; }

        public override string Domain
        {
	        get => AuthenticationHelper.GetHostnameFromUri(BaseUrl);
        }
        
        public IEnumerable<string> SecretKeys
        {
            get
            {
                return new List<string>();
            }
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            return new BasicAuthServerConfiguration(this);
        }

        public Protocol Protocol { get; set; }
        
        /// <summary>
        /// Equality is decided by hash code alone, so any object of any type whose hash matches
        /// counts as equal; Protocol and Projects take no part, so instances differing only in
        /// protocol compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return GetHashCode().Equals(obj.GetHashCode());
        }
        
        /// <summary>
        /// Adding the host's int hash to the BaseUrl string concatenates the number's text with the
        /// URL before hashing; a null BaseUrl joins as empty, a null Host throws.
        /// </summary>
        public override int GetHashCode()
        {
            return (Host.GetHashCode() + BaseUrl).GetHashCode();
        }

        /// <summary>
        /// Copies Host, BaseUrl and Protocol only; Projects is not carried over, and a null BaseUrl
        /// throws.
        /// </summary>
        public override object Clone()
        {
            return new ScmHostInstance(Host, (string)BaseUrl.Clone(), Protocol);
        }

        public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
        {
            var list = new List<Tuple<string, string>>();
            return list;
        }

        public override IEnumerable<string> SecretCategories()
        {
            List<string> list = new List<string>();
            return list;
        }
    }
}
