using Atlassian.Utilities.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SourceTree.Model;
using SourceTree.Web;

namespace SourceTree.Api.Host
{
    /// <summary>
    /// Describes a remote host such as Bitbucket or Stash.
    /// </summary>
    [ExperimentalApi, JsonObject(MemberSerialization.OptIn)]
    public interface IHost
    {
        /// <summary>
        /// Only Id is serialized, so a stored host reference is restored by its Id alone.
        /// </summary>
        [JsonProperty]
        string Id { get; }

        /// <summary>
        /// Name the host is counted under in analytics: its Id.
        /// </summary>
        string AnalyticsId => Id;

        string DisplayName { get; }

        string IconName { get; }

        string UsernamePattern { get; }

        /// <summary>
        /// Presumably built from UsernamePattern; the two should be kept consistent.
        /// </summary>
        Regex UsernameRegex { get; }

        IEnumerable<IAuthenticationScheme> SupportedAuthSchemes { get; }

        string UserAgent { get; }

        /// <summary>
        /// Creates a host instance of this IHost for a given string url.
        /// Consumers should generally prefer the overload that takes a Uri.
        /// </summary>
        IHostInstance CreateInstance(string url);

        /// <summary>
        /// Creates a host instance of this IHost for a given Uri.
        /// </summary>
        IHostInstance CreateInstance(Uri uri);
    }

    /// <summary>
    /// Describes an instance of a host. e.g. stash.company.example or sub.stash.example
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public interface IHostInstance : ICloneable
    {
        /// <summary>
        /// Only Host and BaseUrl are serialized; Domain and the credential data are recomputed
        /// after loading.
        /// </summary>
        [JsonProperty]
        IHost Host { get; set; }

        [JsonProperty]
        string BaseUrl { get; set; }

        string Domain { get; }

        /// <summary>
        /// Category under which REST credentials for this instance are stored.
        /// </summary>
        string RestCredentialsCategory { get; }

        /// <summary>
        /// Each tuple pairs a credential category with its key for the given username.
        /// </summary>
        IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username);

        IEnumerable<string> SecretCategories();

        ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme);
    }

    /// <summary>
    /// Looks up the host types known to the application.
    /// </summary>
    public interface IHostManager
    {
        IEnumerable<IHost> Hosts { get; }

        /// <summary>
        /// Looks up a host of type T by its display name.
        /// </summary>
        T GetHost<T>(string name) where T : IHost;

        IEnumerable<T> GetHosts<T>() where T : IHost;
    }

    /// <summary>
    /// Host that has exactly one instance, identified by fixed canonical values instead of the URL
    /// the user enters.
    /// </summary>
    public interface ISingleInstanceHost : IHost
    {
        /// <summary>
        /// i.e. "bbcloud" regardless of the actual URL
        /// </summary>
        string CanonicalName { get; }

        /// <summary>
        /// i.e. "bitbucket.org" regardless of the actual URL
        /// </summary>
        string CanonicalDomain { get; }

        /// <summary>
        /// i.e. https://bitbucket.org regardless of the actual URL
        /// </summary>
        string CanonicalUrl { get; }

        /// <summary>
        /// i.e. https://bitbucket.org regardless of the actual URL
        /// </summary>
        Uri CanonicalUri { get; }
    }
}
