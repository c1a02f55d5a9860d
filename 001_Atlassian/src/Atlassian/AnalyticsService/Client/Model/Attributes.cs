/*
 * Holds two string attributes, platform version and SCM provider, which Newtonsoft.Json writes
 * under camel-case keys.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
namespace Atlassian.AnalyticsService.Client.Model
{
    public class Attributes
    {
        [JsonProperty("platformVersion")]
        public string PlatformVersion { get; set; }
        [JsonProperty("scmProvider")]
        public string ScmProvider { get; set; }
    }
}
