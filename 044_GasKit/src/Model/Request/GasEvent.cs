/*
 * Describes one analytics event for JSON posting: four required strings and a millisecond Unix
 * timestamp, plus optional fields that only the longer constructors set. Convenience overloads
 * convert DateTime, Version and IPAddress values to the stored primitive forms and chain down to
 * the short constructor, which holds the null checks. Instances cannot be changed once built.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace GasKit.Model.Request
{
    /// <summary>
    /// Properties left null are omitted from the serialized JSON rather than written as null.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GasEvent
    {
        /// <summary>
        /// Converts to UTC first, so an Unspecified-kind value counts as local time, then takes the
        /// milliseconds since 1970-01-01 UTC, truncated by the cast: 00:00:01.5 UTC on that day
        /// gives 1500.
        /// </summary>
        public GasEvent(string name, string server, string product, string user, DateTime serverTime) :
            this(name, server, product, user, (long)serverTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds)
        {
        }

        public GasEvent(string name, string server, string product, string user, long serverTime)
        {
            // Only null triggers these throws; empty strings are accepted.
            Name = name ?? throw new ArgumentException("Should not be null or empty", nameof(name));
            Server = server ?? throw new ArgumentException("Should not be null or empty", nameof(server));
            Product = product ?? throw new ArgumentException("Should not be null or empty", nameof(product));
            User = user ?? throw new ArgumentException("Should not be null or empty", nameof(user));
            ServerTime = serverTime;
        }

        /// <summary>
        /// version and sourceIp must be non-null, since ToString is called on them before any null
        /// checks run.
        /// </summary>
        public GasEvent(string name, string server, string product, string subProduct, Version version, string user, string session, DateTime serverTime, string sen, IPAddress sourceIp, string atlPath, Dictionary<string, string> properties) :
            this(name, server, product, subProduct, version.ToString(), user, session, (long)serverTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds, sen, sourceIp.ToString(), atlPath, properties)
        {
        }

        /// <summary>
        /// Newtonsoft uses this constructor when deserializing and matches its parameters to the
        /// JSON property names.
        /// </summary>
        [JsonConstructor]
        public GasEvent(string name, string server, string product, string subProduct, string version, string user, string session, long serverTime, string sen, string sourceIp, string atlPath, Dictionary<string, string> properties) :
            this(name, server, product, user, serverTime)
        {
            SubProduct = subProduct;
            Version = version;
            Session = session;
            Sen = sen;
            SourceIp = sourceIp;
            AtlPath = atlPath;
            Properties = properties;
        }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("server")]
        public string Server { get; }

        [JsonProperty("product")]
        public string Product { get; }

        [JsonProperty("user")]
        public string User { get; }

        [JsonProperty("serverTime")]
        public long ServerTime { get; }

        [JsonProperty("subproduct")]
        public string SubProduct { get; }

        [JsonProperty("version")]
        public string Version { get; }

        [JsonProperty("session")]
        public string Session { get; }

        [JsonProperty("sen")]
        public string Sen { get; }

        [JsonProperty("sourceIP")]
        public string SourceIp { get; }

        [JsonProperty("atlPath")]
        public string AtlPath { get; }

        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; }
    }
}
