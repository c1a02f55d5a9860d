using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Atlassian.Api.Hash;
using Microsoft.VisualStudio.Composition;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Api.Host;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Model;
using SourceTree.Onboarding;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Web;
using Xunit;
using Action = System.Action;

namespace SourceTree.Tests.Analytics
{
    [CollectionDefinition("Analytics", DisableParallelization = true)]
    public class AnalyticsCollection
    {
    }

    /// <summary>Interface double: members answer from Answers by name, properties keep what is set, the rest give defaults.</summary>
    public class Double<T> : DispatchProxy
    {
        public Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public static T Of(params (string Name, Func<object[], object> Answer)[] answers)
        {
            var proxy = DispatchProxy.Create<T, Double<T>>();
            foreach (var (name, answer) in answers) ((Double<T>)(object)proxy).Answers[name] = answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (Answers.TryGetValue(method.Name, out var answer)) return answer(args);
            if (method.Name.StartsWith("set_")) { values[method.Name.Substring(4)] = args[0]; return null; }
            if (method.Name.StartsWith("get_") && values.TryGetValue(method.Name.Substring(4), out var value)) return value;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>Runs short delays (the 2 s heartbeat start) and records the long ones (reschedules) without running them.</summary>
    [Export(typeof(IDispatcher))]
    public class TestDispatcher : IDispatcher
    {
        public static readonly ConcurrentQueue<TimeSpan> Delays = new ConcurrentQueue<TimeSpan>();

        public Thread Thread => Thread.CurrentThread;

        public void InvokeDelayedAction(TimeSpan delay, Action action)
        {
            Delays.Enqueue(delay);
            if (delay <= TimeSpan.FromSeconds(5)) Task.Delay(delay).ContinueWith(_ => action());
        }

        public void Invoke(Action action) => action();

        public Task InvokeAsync(Action action) => Task.Run(action);

        public TResult Invoke<TResult>(Func<TResult> func) => func();
    }

    /// <summary>The application's WPF-side managers the analytics parts import, and the composition as 037 builds it.</summary>
    public class AnalyticsWorld
    {
        public const string Email = "alice@example.com";
        public static readonly string AnonymousId = Guid.NewGuid().ToString();
        public static Repository Repo;

        public static string DataFolder => Config.ApplicationDataFolder;

        public static IConfigurationManager Config { get; } = new DefaultConfigurationManager();

        [Export]
        public IWebManager WebManager { get; } = Double<IWebManager>.Of(("get_ApplicationUserAgent", a => "SourceTree-Tests"), ("get_HostUserAgent", a => "SourceTree-Tests"));

        /// <summary>050's instance manager takes the process-wide single-instance mutex, so a double gives the id.</summary>
        [Export]
        public IInstanceManager InstanceManager { get; } = Double<IInstanceManager>.Of(("get_AnonymousId", a => AnonymousId));

        [Export]
        public IOnboardingManager OnboardingManager { get; } = Double<IOnboardingManager>.Of(("get_Completed", a => false));

        [Export]
        public IAccountManager AccountManager { get; } = Double<IAccountManager>.Of(("GetDefaultIdentityAccount", a => Identity));

        [Export]
        public IRepositoryManager RepositoryManager { get; } = Double<IRepositoryManager>.Of(("GetRepositoryForPath", a => Repo), ("IsRepo", a => true));

        [Export]
        public IBookmarkManager BookmarkManager { get; } = Double<IBookmarkManager>.Of();

        [Export]
        public ICustomActionsManager CustomActionsManager { get; } = Double<ICustomActionsManager>.Of();

        [Export]
        public IDvcsManager DvcsManager { get; } = Double<IDvcsManager>.Of(("get_Dvcses", a => new List<Model.Dvcss.IDvcs>()));

        private static readonly IAccount Identity = Double<IAccount>.Of(("get_Credentials", a => Credentials));
        private static readonly IUserCredentials Credentials = Double<IUserCredentials>.Of(("get_Email", a => Email));

        /// <summary>Points the gateway and the analytics service at the stand-in server, sets the consent, and composes.</summary>
        public static ExportProvider Compose(bool agreed, params Type[] more)
        {
            var url = HostServer.Server.Start() + "/";
            Config.SetSettingValue("AnalyticsGatewayAnalyticsServerUrl", url);
            Config.SetSettingValue("AasBaseUrl", url);
            Config.SetSettingValue("AnalyticsHasAgreed", agreed);
            Config.SetSettingValue<DateTime?>("AnalyticsLastUploadDate", null);
            Config.SaveSettings();
            Credentials.EmailHash = null;
            foreach (var file in new[] { "AnalyticsUsage.db", "AnalyticsInteractions.db" }) File.Delete(Path.Combine(DataFolder, file));

            var discovery = PartDiscovery.Combine(new AttributedPartDiscovery(Resolver.DefaultInstance, isNonPublicSupported: false), new AttributedPartDiscoveryV1(Resolver.DefaultInstance));
            var assemblies = new[] { typeof(HashingService), typeof(AnalyticsDataManager), typeof(Mau.Submission.Gas.GasMauSubmissionService), typeof(Sourcetree.Analytics.Emau.EMauSubmissionService) }.Select(t => t.Assembly);
            var types = new[] { typeof(DefaultConfigurationManager), typeof(DefaultHostManager), typeof(TestDispatcher), typeof(AnalyticsWorld) }.Concat(more);
            var catalog = ComposableCatalog.Create(Resolver.DefaultInstance)
                .AddParts(discovery.CreatePartsAsync(assemblies).Result)
                .AddParts(discovery.CreatePartsAsync(types.ToArray()).Result);
            var configuration = CompositionConfiguration.Create(catalog);
            configuration.ThrowOnErrors();
            return configuration.CreateExportProviderFactory().CreateExportProvider();
        }

        public static List<string> Received(params string[] texts)
        {
            lock (HostServer.Server.Store.Received) return HostServer.Server.Store.Received.Where(r => texts.All(r.Contains)).ToList();
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
