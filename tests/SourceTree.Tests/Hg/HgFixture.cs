using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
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
using SourceTree.Tests.Git;
using SourceTree.Web;
using Xunit;

namespace SourceTree.Tests.Hg
{
    /// <summary>
    /// The program's Git and Mercurial parts composed through MEF, Mercurial enabled the way start-up
    /// does it; the desktop program's own services are empty stand-ins, and failures are recorded.
    /// hg reads only a configuration of its own (HGRCPATH). The Mercurial settings are left unset after,
    /// as the test host found them.
    /// </summary>
    public class HgFixture : IDisposable, IFailureHandler
    {
        public string Root { get; } = Directory.CreateTempSubdirectory("sthg").FullName;
        public CompositionContainer Container { get; }
        public IConfigurationManager Settings { get; }
        public IDvcsManager Manager { get; }
        public List<string> Failures { get; } = new List<string>();

        public HgFixture()
        {
            var hgrc = Path.Combine(Root, "hgrc");
            File.WriteAllText(hgrc, "[ui]\nusername = Test User <test@example.com>\n");
            Environment.SetEnvironmentVariable("HGRCPATH", hgrc);
            Container = Compose(this, withGit: true);
            Settings = Container.GetExportedValue<IConfigurationManager>();
            Manager = Container.GetExportedValue<IDvcsManager>();
            Manager.EnableSupport("hg");
        }

        /// <summary>
        /// The DVCS parts; without Git, Mercurial's optional import of the git IDvcs stays empty.
        /// </summary>
        public static CompositionContainer Compose(IFailureHandler failureHandler, bool withGit)
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(DefaultDvcsManager).Assembly),
                new AssemblyCatalog(typeof(Mercurial).Assembly),
                new TypeCatalog(typeof(DefaultConfigurationManager)));
            if (withGit) catalog.Catalogs.Add(new AssemblyCatalog(typeof(Dvcss.Git).Assembly));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue(Empty.Of<IInteractionsManager>());
            container.ComposeExportedValue(Empty.Of<IWebManager>());
            container.ComposeExportedValue(Empty.Of<IDispatcher>());
            container.ComposeExportedValue(Empty.Of<IApplicationManager>());
            container.ComposeExportedValue(Empty.Of<IDownloadManager>());
            container.ComposeExportedValue(Empty.Of<INotificationsManager>());
            container.ComposeExportedValue(Empty.Of<ISshKeyManager>());
            container.ComposeExportedValue(failureHandler);
            container.ComposeExportedValue("windowscredentialmanager", Empty.Of<ISecretManager>());
            return container;
        }

        public void HandleGeneralTaskFailure(string path, string context, int exitCode, string errorOutput, bool displayToUser)
        {
            lock (Failures)
                Failures.Add($"{context}: {errorOutput}");
        }

        public IRepoHandler Handler(string path) => Manager.GetRepositoryHandler(path);

        public string NewFolder(string name = "repo") => Directory.CreateDirectory(Path.Combine(Root, name + Guid.NewGuid().ToString("N").Substring(0, 8))).FullName;

        /// <summary>
        /// A repository with one commit (revision 0) of a.txt ("one\ntwo\n") and c.txt.
        /// </summary>
        public string NewRepo()
        {
            var path = NewFolder();
            Hg(Path.GetTempPath(), "init", path);
            Write(path, "c.txt", "c\n");
            Commit(path, "a.txt", "one\ntwo\n", "first");
            return path;
        }

        public void Commit(string repo, string file, string content, string message)
        {
            Write(repo, file, content);
            Hg(repo, "commit", "-A", "-m", message);
        }

        public static void Write(string repo, string file, string content) => File.WriteAllText(Path.Combine(repo, file), content);

        public static string Read(string repo, string file) => File.ReadAllText(Path.Combine(repo, file));

        /// <summary>
        /// Runs hg through the program's process runner and returns its output.
        /// </summary>
        public string Hg(string dir, params string[] args)
        {
            var process = Manager.GetRepositoryHandler(RepoType.Mercurial).GetGeneralRepoProcess(args.ToList(), dir).RunThis();
            Assert.True(process.Success, process.ErrorOutput);
            return process.Output.Trim();
        }

        public static void RunAll(IEnumerable<IRepoProcess> processes)
        {
            foreach (var process in processes)
                Assert.True(process.Run(), process.DisplayCommand + "\n" + process.ErrorOutput);
        }

        public void Dispose()
        {
            Settings.SetSettingValue("EnableHgSupport", false);
            Settings.SetSettingValue(Mercurial.InstalledTypeSettingName, -1);
            Settings.SetSettingValue(Mercurial.SystemPathSettingName, string.Empty);
            Settings.SaveSettings();
            Container.Dispose();
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Runs after the parallel tests, alone: it changes the Mercurial settings while it runs.
    /// </summary>
    [CollectionDefinition("hg", DisableParallelization = true)]
    public class HgCollection : ICollectionFixture<HgFixture>
    {
    }
}
