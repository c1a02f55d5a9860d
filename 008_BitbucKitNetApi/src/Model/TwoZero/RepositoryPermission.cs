/*
 * Pairs a Repository with a permission string. Unlike the other models, its properties have public
 * setters, so both can be replaced after construction.
 */
using Newtonsoft.Json;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Wrapper object used in base repository permissions request
    /// </summary>
    public class RepositoryPermission 
    {
        [JsonProperty("repository", NullValueHandling = NullValueHandling.Ignore)]
        public Repository Repository { get; set; }

        [JsonProperty("permission", NullValueHandling = NullValueHandling.Ignore)]
        public string Permission { get; set; }

        /// <summary>
        /// The attribute makes Newtonsoft use this constructor when reading JSON.
        /// </summary>
        [JsonConstructor]
        public RepositoryPermission(Repository repo, string permission)
        {
            Repository = repo;
            Permission = permission;
        }
    }


}
