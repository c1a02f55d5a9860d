using Newtonsoft.Json;
using System;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Write implementation for an entity object representing a Bitbucket top-level entity
    /// Currently only includes uuid, but can be altered to contain others
    /// </summary>
    public abstract class AbstractBitbucketEntity
    {
        /// <summary>
        /// Abstract Bitbucket Entity constructor takes a uuid
        /// </summary>
        /// <param name="uuid">System.Guid nullable because not all top-level entities will have uuids</param>
        public AbstractBitbucketEntity(Guid? uuid) { Uuid = uuid; }

        /// <summary>
        /// Set UUID through JSON
        /// </summary>
        [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? Uuid { get; }
    }

    


    /// <summary>
    /// Base for entities that carry both a uuid and a Links block. Links is set once in the
    /// constructor and has no setter, so it can only come from the constructor arguments.
    /// </summary>
    public abstract class AbstractLinkedBitbucketEntity : AbstractBitbucketEntity
    {
        protected AbstractLinkedBitbucketEntity(Guid? uuid, Links links) : base(uuid)
        {
            // Null is accepted; the JSON attribute omits the links key when this is null.
            Links = links;
        }

        [JsonProperty("links", NullValueHandling = NullValueHandling.Ignore)]
        public Links Links { get; }
    }
}
