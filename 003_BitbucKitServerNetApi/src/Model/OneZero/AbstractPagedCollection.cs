/*
 * Generic page wrapper holding paging metadata plus the page's Values, each deserialized from its
 * JSON key. Every metadata field is nullable, so a key missing from the payload leaves it null
 * rather than zero or false.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public abstract class AbstractPagedCollection<T>
    {
        [JsonProperty("size")]
        public int? Size { get; set; }

        [JsonProperty("limit")]
        public int? Limit { get; set; }

        [JsonProperty("start")]
        public int? Start { get; set; }

        [JsonProperty("isLastPage")]
        public bool? IsLastPage { get; set; }

        [JsonProperty("nextPageStart")]
        public int? NextPageStart { get; set; }

        [JsonProperty("filter")]
        public string Filter { get; set; }

        [JsonProperty("values")]
        public IEnumerable<T> Values { set; get; }
    }
}
