/*
 * Gives each hardware model the WMI query that fills its properties.
 */
namespace SourceTree.Api.Benchmark.Models
{
    public interface IBenchmarkStat
    {
        string WMIObjectSearchString { get;}
    }
}
