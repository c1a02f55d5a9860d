using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Sourcetree.Composition.VSMef.Net471;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Tests.Git;
using SourceTree.Web;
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
    /// The services only the desktop program (the WPF folders) exports, standing in for them when the
    /// program's non-WPF assemblies are composed.
    /// </summary>
    public class DesktopServiceStandIns
    {
        [Export] public INotificationsManager Notifications => Empty.Of<INotificationsManager>();
        [Export] public IDispatcher Dispatcher => Empty.Of<IDispatcher>();
        [Export] public IInteractionsManager Interactions => Empty.Of<IInteractionsManager>();
        [Export] public IWebManager Web => Empty.Of<IWebManager>();
        [Export] public IDownloadManager Downloads => Empty.Of<IDownloadManager>();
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

        /// <summary>
        /// Exported in the System.Composition style (the two imports above: System.ComponentModel.Composition).
        /// </summary>
        [Import("apitoken")]
        public SourceTree.Accounts.IRemoteHostAuthenticationManager ApiTokenAuthentication { get; private set; }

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
