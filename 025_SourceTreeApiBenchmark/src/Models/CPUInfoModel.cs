/*
 * Describes the processor for the hardware stats. Its attributed properties are filled by
 * reflection from each Win32_Processor object the query returns, and ToString formats them for
 * display.
 */
using System.Text;

namespace SourceTree.Api.Benchmark.Models
{
    [System.Serializable]
    public class CPUInfoModel : IBenchmarkStat
    {
        /// <summary>
        /// Each attribute argument must match a Win32_Processor property name exactly, or the
        /// lookup for it fails.
        /// </summary>
        [Attributes.WMILookupInfo("MaxClockSpeed")]
        public string MaxClockSpeed { get; set; }
        [Attributes.WMILookupInfo("NumberOfCores")]
        public string NumberOfCores { get; set; }
        [Attributes.WMILookupInfo("NumberOfLogicalProcessors")]
        public string NumberOfLogicalProcessors { get; set; }
        [Attributes.WMILookupInfo("Description")]
        public string Description { get; set; }
        public string WMIObjectSearchString
        {
            get
            {
                return "Select * from Win32_Processor";
            }
        }
        /// <summary>
        /// NumberOfLogicalProcessors is filled but not printed. A property left null prints as an
        /// empty value after its label.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("CPU");
            stringBuilder.AppendLine("   Cores:       " + NumberOfCores);
            stringBuilder.AppendLine("   Clock:       " + MaxClockSpeed);
            stringBuilder.AppendLine("   Description: " + Description);
            return stringBuilder.ToString();
           
        }
    }
}
