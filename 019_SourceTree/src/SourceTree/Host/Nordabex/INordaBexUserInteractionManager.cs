using Atlassian.Utilities.Attributes;

using SourceTree.Api.Host;
using SourceTree.Api.Host.Interaction;

namespace SourceTree.Host.Nordabex
{
    /// <summary>
    /// (Experimental) This interface defines the user interaction manager provided by this plugin.
    /// </summary>
    [ExperimentalApi]
    public interface INordaBexUserInteractionManager : IRemoteHostUserInteractionManager
    {
        /// <summary>(Experimental) Gets the email address associated with this host instance.</summary>
        string Email { get; }

        /// <summary>(Experimental) Gets the instance of this host.</summary>
        IHostInstance HostInstance { get; }
    }
}
