/*
 * Detail fields nested under "attributes" in a survey. The data manager's saved copy fills only
 * comment, role and allow_contact, while the feedback service fills the OS, client and version
 * fields when sending.
 */
using System;
using Newtonsoft.Json;

namespace SourceTree.Analytics.NPS.Transport {
	public class NPSSurveyAttributes {
		[JsonProperty(PropertyName = "comment")]
		public string Comment { get; set; }

        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }

		[JsonProperty(PropertyName = "allow_contact")]
		public bool AllowContact { get; set; }

		[JsonProperty(PropertyName = "os")]
		public string OS { get; set; }

		[JsonProperty(PropertyName = "client")]
		public string Client { get; set; }

		[JsonProperty(PropertyName = "version")]
		public string Version { get; set; }

		[JsonProperty(PropertyName = "os_version")]
		public string OSVersion { get; set; }
	}
}
