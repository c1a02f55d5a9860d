/*
 * Describes installed RAM. Each Win32_PhysicalMemory object sets MemoryBytes once, and MemoryGb
 * turns the summed bytes into whole gigabytes for ToString.
 */
using System;
using System.Text;

namespace SourceTree.Api.Benchmark.Models
{
    [System.Serializable]
    public class MemoryInfoModel : IBenchmarkStat
    {
        private string _memoryBytes;

        /// <summary>
        /// Set once per memory module; each capacity is added to the ones before, so this is the
        /// machine's total.
        /// </summary>
        [Attributes.WMILookupInfo("Capacity")]
        public string MemoryBytes
        {
            get => _memoryBytes;
            // The first module's value is stored as is, and later ones are added as ulong. For
            // example, two modules of 8589934592 give 17179869184. The sum keeps growing on a
            // reused instance, so each run needs a fresh model.
            set => _memoryBytes = _memoryBytes == null ? value : (ulong.Parse(_memoryBytes) + ulong.Parse(value)).ToString();
        }

        public string MemoryGb
        {
            get
            {
                // Divides by 2^30 and formats with no decimals, so 17179869184 bytes gives "16".
                return (String.Format("{0:F0}", (double.Parse(MemoryBytes) / 1073741824.0d)).ToString());
            }
        }
        public string WMIObjectSearchString
        {
            get
            {
                return "Select * from Win32_PhysicalMemory";
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("RAM");
            stringBuilder.AppendLine("   Available:   " + MemoryGb + "GB");
            return stringBuilder.ToString();
        }
    }
}
