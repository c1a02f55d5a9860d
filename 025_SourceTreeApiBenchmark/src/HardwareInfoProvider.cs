using SourceTree.Api.Benchmark.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace SourceTree.Api.Benchmark
{
    /// <summary>
    /// Provides hardware/WMI stats from Windows
    /// </summary>
    public class HardwareInfoProvider
    {
        /// <summary>
        /// Provides hardware/WMI properties of user device
        /// </summary>
        public static IEnumerable<IBenchmarkStat> GetHardwareBenchmark()
        {
            List<IBenchmarkStat> benchmarkResults = new List<IBenchmarkStat>();

            benchmarkResults.Add(new CPUInfoModel());
            benchmarkResults.Add(new MemoryInfoModel());
            benchmarkResults.Add(new OSInfoModel());

            //probes each hardware queries and processes each results
            foreach (IBenchmarkStat type in benchmarkResults)
            {
                // Each model supplies its own WQL query, and the searcher is disposed once its
                // results have been read.
                using (ManagementObjectSearcher WmiSearcher = new ManagementObjectSearcher(type.WMIObjectSearchString))
                {
                    //process each WMI query results
                    ManagementObjectCollection Results = WmiSearcher.Get();

                    // When a query returns several objects, as with multiple processors or memory
                    // modules, each one is set on the same model: the last object's values remain,
                    // except memory capacity, which MemoryInfoModel adds up.
                    foreach (ManagementBaseObject WmiObject in Results)
                    {
                        var properties = type.GetType().GetProperties();
                        for (int i = 0; i < properties.Length; i++)
                        {
                            var wmiLookupAttribute = (Attributes.WMILookupInfo)Attribute.GetCustomAttribute(properties[i], typeof(Attributes.WMILookupInfo));
                            if (wmiLookupAttribute != null && properties[i].CanWrite)
                            {
                                // A missing WMI value is stored as null. A property named in the
                                // attribute but absent from the class throws.
                                properties[i].SetValue(type, WmiObject[wmiLookupAttribute.InfoName]?.ToString());
                            }
                        }

                    }
                }
            }
            

            return benchmarkResults;
        }
    }
}
