/*
 * Holds batch submission counts. Both arrive as strings and go through int.TryParse, so missing or
 * non-numeric values become 0.
 */
using Newtonsoft.Json;

namespace GasKit.Model.Response
{
    public class GasEventsSubmissionStatus
    {

        public GasEventsSubmissionStatus([JsonProperty("processed")]string processed, string skipped)
        {
            int.TryParse(processed, out int p);
            Processed = p;
            int.TryParse(skipped, out int s);
            Skipped = s;
        }

        public int Processed { get; }

        public int Skipped { get; }

    }
}
