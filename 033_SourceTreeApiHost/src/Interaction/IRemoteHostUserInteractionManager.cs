/*
 * Contract for prompting a login to a remote host, optionally for a given identity.
 */
using Atlassian.Utilities.Attributes;

namespace SourceTree.Api.Host.Interaction
{
    [ExperimentalApi]
    public interface IRemoteHostUserInteractionManager
    {
        bool Login();

        bool Login(string identity);
    }
}
