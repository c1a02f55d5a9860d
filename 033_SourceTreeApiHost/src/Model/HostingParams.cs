/*
 * Empty class with only a parameterless constructor; it holds no data.
 */
namespace SourceTree.Api.Host.Model
{
    public class HostingParams
    {
        public HostingParams()
        {
        }
    }
}
