/*
 * Marks a property with the name of the WMI property its value is read from.
 */
using System;

namespace SourceTree.Api.Benchmark.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class WMILookupInfo : Attribute
    {
        public string InfoName { get; set; }

        public WMILookupInfo(string infoName)
        {
            InfoName = infoName;
        }
    }
}
