/*
 * Wraps an IHost for UI choices; DisplayName and Id are read through to the host on each access,
 * not copied.
 */
namespace SourceTree.Api.Host.View.Hosted
{
    public class HostUiOption : IHostUiOption
    {
        public HostUiOption(IHost host)
        {
            this.Host = host;
        }

        public IHost Host { get; }

        public string DisplayName
        {
            get { return Host.DisplayName; }
        }

        public string Id
        {
            get { return Host.Id; }
        }
    }
}
