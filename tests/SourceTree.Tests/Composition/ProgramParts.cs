using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Sourcetree.Composition.VSMef.Net471;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Tests.Core;
using Xunit;

namespace SourceTree.Tests.Composition
{
    /// <summary>
    /// Tests that read or write the user's settings folder (user.config, the composition cache) run alone.
    /// </summary>
    [CollectionDefinition("User config", DisableParallelization = true)]
    public class UserConfigCollection
    {
    }

    /// <summary>
    /// The services the WPF assemblies export (notifications, UI dispatcher), standing in for them when the
    /// program's non-WPF assemblies are composed.
    /// </summary>
    public class WpfServiceStandIns
    {
        [Export(typeof(INotificationsManager))]
        public INotificationsManager Notifications => DispatchProxy.Create<INotificationsManager, CoreParts.RecordingProxy>();

        [Export(typeof(IDispatcher))]
        public IDispatcher Dispatcher => DispatchProxy.Create<IDispatcher, CoreParts.RecordingProxy>();
    }

    /// <summary>
    /// Imports as AppRoot does; composed from the assemblies beside the test assembly.
    /// </summary>
    public class ProgramRoot
    {
        [Import]
        public IConfigurationManager ConfigurationManager { get; private set; }

        [Import(AllowDefault = true)]
        public Sourcetree.Installation.IApplicationUpdater ApplicationUpdater { get; private set; }

        public static string CacheFolder => Path.GetDirectoryName(System.Configuration.ConfigurationManager
            .OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);

        public static async Task<ProgramRoot> Compose()
        {
            var root = new ProgramRoot();
            Assert.True(await new VSMefCompositionManager().Compose(root));
            return root;
        }
    }
}
