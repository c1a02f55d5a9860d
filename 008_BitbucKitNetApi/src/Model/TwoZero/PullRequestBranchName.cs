/*
 * Wraps a branch name as a JSON object holding one name property.
 */
using Newtonsoft.Json;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    public class PullRequestBranchName
    {
        /// <summary>
        /// A null name is omitted from the serialized JSON entirely.
        /// </summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; }

        public PullRequestBranchName(string name)
        {
            Name = name;
        }
    }
}
