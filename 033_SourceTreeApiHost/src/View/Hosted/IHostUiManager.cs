/*
 * Contract for building an observable list of UI options for hosts of a given type.
 */
using Atlassian.Utilities.Attributes;
using System.Collections.ObjectModel;

namespace SourceTree.Api.Host.View.Hosted
{
    [ExperimentalApi]
    public interface IHostUiManager
    {
        ObservableCollection<IHostUiOption> GetHostUIOptions<T>() where T : IHost;
    }
}
