/*
 * Describes the operating system. Its caption and build number are filled by reflection from the
 * Win32_OperatingSystem query, and ToString prints them.
 */
using System.Text;

namespace SourceTree.Api.Benchmark.Models
{
    [System.Serializable]
    public class OSInfoModel : IBenchmarkStat
    {
        [Attributes.WMILookupInfo("BuildNumber")]
        public string BuildNumber { get; set; }
        /// <summary>
        /// The property name differs from the WMI name; the lookup uses the attribute's "Caption",
        /// not "OSDescription".
        /// </summary>
        [Attributes.WMILookupInfo("Caption")]
        public string OSDescription { get; set; }
        public string WMIObjectSearchString
        {
            get
            {
                return "Select * from Win32_OperatingSystem";
            }
        }
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("Operating System");
            stringBuilder.AppendLine("   Description: " + OSDescription);
            stringBuilder.AppendLine("   Build:       " + BuildNumber);
            return stringBuilder.ToString();
        }
    }
}
