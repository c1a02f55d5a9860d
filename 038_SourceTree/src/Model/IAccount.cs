namespace SourceTree.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Api.Host;
    using Newtonsoft.Json;

    /// <summary>
    /// Only members marked with JsonProperty are serialised; the derived names and ids are rebuilt
    /// after loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public interface IAccount : ICloneable, IComparable
    {
        [JsonProperty]
        bool Authenticate { get; set; }

        [JsonProperty]
        IHostInstance HostInstance { get; set; }

        [JsonProperty]
        IUserCredentials Credentials { get; set; }

        // Default flag should be stored against account
        [JsonProperty(PropertyName = "IsDefault")]
        bool IsDefaultForType { get; set; }

        string DisplayName { get; }

        string Id { get; }

        string TypeLabel { get; }

        bool IsMutable { get; }
        bool IsDeletable { get; }

        // Note: key = category || host instance domain, value = password = username or /oauth/username
        IEnumerable<Tuple<string, string>> GetSecretKeys();
    }
}
