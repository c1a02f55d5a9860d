/*
 * Request body for a survey submission and the format of the saved retry file; the JsonProperty
 * attributes set the lowercase field names.
 */
using Newtonsoft.Json;

namespace SourceTree.Analytics.NPS.Transport {
	public class NPSSurvey {
		[JsonProperty(PropertyName = "rating")]
		public int Rating { get; set; }

        [JsonProperty(PropertyName = "completed")]
        public bool Completed { get; set; }

		[JsonProperty(PropertyName = "attributes")]
		public NPSSurveyAttributes Attributes { get; set; }
	}
}
