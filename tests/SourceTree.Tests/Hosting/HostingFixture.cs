using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using HostServer;
using Microsoft.VisualStudio.Composition;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.ViewModel.Hosted;
using SourceTree.Web;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    /// <summary>
    /// The hosts composed as the program composes them (VS-MEF over both attribute styles, every
    /// assembly whose name carries SourceTree/Sourcetree/Atlassian), pointed at the stand-in server;
    /// the web and interaction managers, WPF parts of the program, are replaced.
    /// </summary>
    public sealed class HostingFixture
    {
        public HostingFixture()
        {
            Environment.SetEnvironmentVariable("SOURCETREE_CREDENTIALS_FILE", Path.Combine(Path.GetTempPath(), "st-credentials-" + Guid.NewGuid().ToString("N") + ".json"));
            Url = Server.Start();
            var assemblies = Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll").Select(Path.GetFileName)
                .Where(f => (f.Contains("SourceTree") || f.Contains("Sourcetree") || f.Contains("Atlassian")) && !f.StartsWith("SourceTree.Tests"))
                .Select(f => Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(AppContext.BaseDirectory, f)))).ToList();
            var discovery = PartDiscovery.Combine(new AttributedPartDiscovery(Resolver.DefaultInstance, isNonPublicSupported: false), new AttributedPartDiscoveryV1(Resolver.DefaultInstance));
            var catalog = ComposableCatalog.Create(Resolver.DefaultInstance)
                .AddParts(discovery.CreatePartsAsync(assemblies).GetAwaiter().GetResult())
                .AddParts(new AttributedPartDiscovery(Resolver.DefaultInstance, isNonPublicSupported: true).CreatePartsAsync(new[] { typeof(StandInWebManager), typeof(StandInInteractionsManager) }).GetAwaiter().GetResult());
            Configuration = CompositionConfiguration.Create(catalog.WithCompositionService());
            Exports = Configuration.CreateExportProviderFactory().CreateExportProvider();
            PointBitbucketAtTheServer();
            Exports.GetExportedValue<IConfigurationManager>().SaveSettings();
        }

        /// <summary>
        /// The settings are shared with every test that saves or reloads them, so they are set again
        /// (and saved once) before the hosts are used.
        /// </summary>
        private void PointBitbucketAtTheServer()
        {
            var settings = Exports.GetExportedValue<IConfigurationManager>();
            settings.SetSettingValue("BitbucketHostApiBaseUrl", Url + "/");
            settings.SetSettingValue("BitbucketHostBaseUrl", Url);
        }

        public string Url { get; }

        public CompositionConfiguration Configuration { get; }

        public ExportProvider Exports { get; }

        public Store Store => Server.Store;

        public ISecretManager Secrets => Exports.GetExportedValue<ISecretManager>("windowscredentialmanager");

        public IScmHost Host(string displayName)
        {
            PointBitbucketAtTheServer();
            return Exports.GetExportedValue<IHostManager>().GetHost<IScmHost>(displayName);
        }

        /// <summary>An account as the account wizard makes one: the host's instance, the scheme's credentials, the scheme's manager saving the secret.</summary>
        public ScmAccount AddAccount(IScmHost host, string url, string username, string secret)
        {
            var scheme = host.SupportedAuthSchemes.First(s => s is SourceTree.Api.Account.Basic.BasicAuthAuthenticationScheme);
            var account = new ScmAccount(host.CreateInstance(url), scheme.NewCredentials(username), true);
            Exports.GetExportedValue<IAuthenticationUIManager>().GetAuthenticationManager(account).SaveSecret(account, secret.ToSecureString());
            return account;
        }

        /// <summary>One page through HostingHandler, as the repository list asks for it.</summary>
        public static async Task<PaginatedCollection<HostedRepo>> Page(IAccount account, HostedUserGrouping grouping, int page, string searchFor = null)
        {
            PaginatedCollection<HostedRepo> result = null;
            var parameters = new HostingRepoListParams(account) { SelectedGrouping = grouping };
            var outcome = await HostingHandler.GetRepositories(parameters, (p, r) => (result = r.Result) != null, page, searchFor, default);
            Assert.True(outcome.Item1);
            return result;
        }
    }

    [CollectionDefinition("Hosting")]
    public class HostingCollection : ICollectionFixture<HostingFixture>
    {
    }

    /// <summary>
    /// Internal and in the System.Composition style, so that only this fixture (which asks for
    /// non-public parts) composes it, not a composition of the test assembly.
    /// </summary>
    [System.Composition.Export(typeof(IWebManager))]
    internal class StandInWebManager : IWebManager
    {
        public string HostUserAgent => "SourceTree-Tests";
        public string ApplicationUserAgent => "SourceTree-Tests/1.0";
        public string ApplicationVersion => "1.0";
        public string ApplicationName => "SourceTree";
        public void MarkProxyCredentialsInvalid(NetworkCredential oldcred) { }
        public NetworkCredential GetProxyCredentials(bool p) => null;
        public void PromptForProxyCredentials() { }
        public void GetSavedProxyAuthentication(out string username, out SecureString password) { username = null; password = null; }
        public IWebProxy GetCustomProxy() => null;
        public Task<byte[]> GetFileAsync(Uri requestUri, string authenticationHeaderValue) => new HttpClient().GetByteArrayAsync(requestUri);
    }

    /// <summary>Nobody answers a prompt in a test.</summary>
    [System.Composition.Export(typeof(IInteractionsManager))]
    internal class StandInInteractionsManager : IInteractionsManager
    {
        public AuthenticationDetails PromptForUsernameAndSecret(string title, string message) => new AuthenticationDetails();
        public AuthenticationDetails PromptForSecret(string username, string title, string message) => new AuthenticationDetails();
        public void SaveSecret(string host, string category, Func<string, string, string> makePersistenceKey, AuthenticationDetails ret) { }
    }
}
