/*
 * What a UI choice exposes: the host, its display name and id.
 */
namespace SourceTree.Api.Host.View.Hosted
{
    public interface IHostUiOption
    {
        IHost Host { get; }

        string DisplayName { get; }

        string Id { get; }
    }
}
