/*
 * Sets up one shared Git environment for the tests. The constructor writes a private global git
 * configuration and points git at it through environment variables. It then composes the program's
 * DVCS and Git assemblies with MEF, registers Empty proxies for several service interfaces, and
 * enables Git support. Tests create folders and repositories under Root and drive git through Git,
 * which sends every command through the same process runner the code under test uses. Dispose
 * releases the container and removes Root, and GitCollection lets xUnit share a single fixture
 * across the "git" collection.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Web;
using Xunit;

namespace SourceTree.Tests.Git
{
    /// <summary>
    /// The program's Git parts composed through MEF; the services only the desktop program exports are
    /// empty stand-ins. Git runs with a global configuration of its own in a temp folder.
    /// </summary>
    public class GitFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets one unique temp subdirectory with the "stgit" prefix. Every folder
        /// NewFolder makes lives under it, so Dispose can remove them all with one recursive
        /// delete.
        /// </summary>
        public string Root { get; } = Directory.CreateTempSubdirectory("stgit").FullName;
        public CompositionContainer Container { get; }
        public IDvcsManager Manager { get; }

        public GitFixture()
        {
            var globalConfig = Path.Combine(Root, "gitconfig");
            // The configuration does three things. It gives commits an identity without any user
            // configuration. It names the first branch master, which the tests assert on. It
            // allows the file protocol, so `submodule add` from a local folder path can clone.
            File.WriteAllText(globalConfig, "[user]\n\tname = Test User\n\temail = test@example.com\n[init]\n\tdefaultBranch = master\n[protocol \"file\"]\n\tallow = always\n");
            // Environment variables are process-wide, so they affect every git child process
            // started afterwards, including those from other tests. They must be set before the
            // first git command runs through Manager.
            Environment.SetEnvironmentVariable("GIT_CONFIG_GLOBAL", globalConfig);
            // This keeps the machine's system-level git configuration from changing results.
            Environment.SetEnvironmentVariable("GIT_CONFIG_NOSYSTEM", "1");
            // The catalog holds the DVCS manager's assembly, the Git assembly and, of the
            // configuration assembly, only DefaultConfigurationManager.
            Container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(DefaultDvcsManager).Assembly),
                new AssemblyCatalog(typeof(Dvcss.Git).Assembly),
                new TypeCatalog(typeof(DefaultConfigurationManager))));
            // These exports are registered before the first GetExportedValue, so they are already
            // present when the manager and its dependencies are composed.
            Add<IInteractionsManager>(); Add<IWebManager>(); Add<IDispatcher>(); Add<IFailureHandler>(); Add<IApplicationManager>();
            Add<IDownloadManager>(); Add<INotificationsManager>(); Add<ISshKeyManager>();
            // This export is registered under the contract name "windowscredentialmanager" rather
            // than the type's contract, so only imports that ask for that name receive it.
            Container.ComposeExportedValue("windowscredentialmanager", Empty.Of<ISecretManager>());
            Manager = Container.GetExportedValue<IDvcsManager>();
            Manager.EnableSupport(RepoType.Git);
        }

        /// <summary>
        /// Registers an Empty proxy as the export for T's type contract.
        /// </summary>
        private void Add<T>() where T : class => Container.ComposeExportedValue(Empty.Of<T>());

        public IRepoHandler Handler(string path) => Manager.GetRepositoryHandler(path);

        /// <summary>
        /// Appends the first 8 of the 32 hex digits of a new GUID, giving for example
        /// "repo1a2b3c4d". Repeated calls with the same name therefore get separate folders.
        /// </summary>
        public string NewFolder(string name = "repo") => Directory.CreateDirectory(Path.Combine(Root, name + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        /// <summary>
        /// A repository with one commit of a.txt ("one\ntwo\n").
        /// </summary>
        public string NewRepo()
        {
            var path = NewFolder();
            Git(path, "init", "-q");
            Commit(path, "a.txt", "one\ntwo\n", "first");
            return path;
        }

        public string NewBare()
        {
            var path = NewFolder("bare");
            Git(path, "init", "-q", "--bare");
            return path;
        }

        public void Commit(string repo, string file, string content, string message)
        {
            Write(repo, file, content);
            Git(repo, "add", "--", file);
            Git(repo, "commit", "-q", "-m", message);
        }

        public static void Write(string repo, string file, string content)
        {
            // Parent folders are created first so nested paths such as "d/n.txt" can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(repo, file)));
            File.WriteAllText(Path.Combine(repo, file), content);
        }

        public static string Read(string repo, string file) => File.ReadAllText(Path.Combine(repo, file));

        /// <summary>
        /// Runs git through the program's process runner and returns its output.
        /// </summary>
        public string Git(string dir, params string[] args)
        {
            // Runs the command in dir as the working directory. A failed command fails the test
            // with git's error output as the message. The output is trimmed, so for example
            // rev-parse returns a bare SHA.
            var process = Manager.GetRepositoryHandler(RepoType.Git).GetGeneralRepoProcess(args.ToList(), dir).RunThis();
            Assert.True(process.Success, process.ErrorOutput);
            return process.Output.Trim();
        }

        public static void RunAll(System.Collections.Generic.IEnumerable<IRepoProcess> processes)
        {
            // Runs the processes in order. The first failure throws from Assert and stops the
            // rest, reporting the command and its error output.
            foreach (var process in processes)
                Assert.True(process.Run(), process.DisplayCommand + "\n" + process.ErrorOutput);
        }

        public void Dispose()
        {
            Container.Dispose();
            // Delete errors are ignored, so a file that is still locked does not fail teardown.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// An object of any interface whose members do nothing and return defaults.
    /// </summary>
    public class Empty : DispatchProxy
    {
        /// <summary>
        /// DispatchProxy.Create requires T to be an interface.
        /// </summary>
        public static T Of<T>() where T : class => Create<T, Empty>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var type = targetMethod.ReturnType;
            // A completed Task lets callers await void-like async members without receiving null.
            if (type == typeof(Task)) return Task.CompletedTask;
            // Value types get their default through Activator.CreateInstance, for example bool
            // becomes false and int becomes 0. Void, Task<T> and every other reference type return
            // null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Runs apart from the other tests: composing Git saves the program's settings, which other tests read back.
    /// </summary>
    [CollectionDefinition("git", DisableParallelization = true)]
    public class GitCollection : ICollectionFixture<GitFixture>
    {
    }
}
