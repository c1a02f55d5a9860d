/*
 * Server domain and base URI for credentials.
 */
namespace SourceTree.Model
{
    public interface ICredentialsServerConfiguration
    {
        string Domain { get; }

        string BaseUri { get; }
    }
}
