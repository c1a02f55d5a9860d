using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SourceTree.Analytics;
using SourceTree.Model;
using Xunit;

namespace SourceTree.Tests.Analytics
{
    /// <summary>
    /// Tests in one xUnit collection run one after another; these share Config, AnalyticsWorld.Repo
    /// and the static lists of RecordingSubmitter.
    /// </summary>
    [Collection("User config")]
    public class AnalyticsTests
    {
        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 email; the tests expect this hash in posts, not the
        /// address itself.
        /// </summary>
        private static readonly string Hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(AnalyticsWorld.Email))).ToLowerInvariant();

        [Fact]
        public void InteractionsAreWrittenOnlyWhenAgreedToAndSummarisedForSubmission()
        {
            // A unique name under the temp folder that is never created.
            var path = Path.Combine(Path.GetTempPath(), "no-such-repo-" + Guid.NewGuid().ToString("N"));
            AnalyticsWorld.Repo = new Repository { Path = path };
            string[] args = { "Path", path, "Type", "Git", "Remote Count", "2" };

            // Consent is turned off before Initialize, so nothing may be queued from the start.
            var refused = AnalyticsWorld.Compose(true).GetExportedValue<IAnalyticsDataManager>();
            ((IAnalyticsService)refused).SetEnabled(false).Wait();
            ((IAnalyticsService)refused).Initialize();
            refused.AddInteraction("repo_open", args);
            refused.Save(true);
            // Compose deleted both .db files, so an empty folder here means the refused manager
            // wrote nothing.
            Assert.Empty(Directory.GetFiles(AnalyticsWorld.DataFolder, "Analytics*.db"));

            // Set before composing, because the state handed to InitialiseCache is captured then.
            AnalyticsWorld.Config.SetSettingValue("Language", "fr-FR");
            var manager = AnalyticsWorld.Compose(true, typeof(RecordingSubmitter)).GetExportedValue<IAnalyticsDataManager>();
            ((IAnalyticsService)manager).Initialize();
            manager.AddInteraction("repo_open", args);
            manager.AddInteraction("commit", "Action", "Click");
            manager.Save(true);
            // Queued dates are in Sydney time, so this day can differ from the local date.
            var today = AnalyticsHelper.QueuedSydneyDate().ToString("dd-MM-yyyy");
            Assert.Equal($"{today},{path},0,2", File.ReadAllText(Path.Combine(AnalyticsWorld.DataFolder, "AnalyticsInteractions.db")).Trim());
            Assert.StartsWith(today + ",", File.ReadAllText(Path.Combine(AnalyticsWorld.DataFolder, "AnalyticsUsage.db")));
            // Only "commit" reaches the submitter; "repo_open" went to the interactions file
            // instead.
            Assert.Equal(("commit", "Click"), (RecordingSubmitter.Stored.Single().Key, RecordingSubmitter.Stored.Single().Value["Action"]));
            // Reset before the assertion so a failure still leaves the default for later tests;
            // State already holds the captured value.
            AnalyticsWorld.Config.SetSettingValue("Language", "");
            Assert.Equal("fr-FR", RecordingSubmitter.State.SourceTreeLanguage);

            // A new "ui viewed" post shows the forced submission has run, so the count is taken
            // first.
            var emau = AnalyticsWorld.Received("ui viewed").Count;
            ((IAnalyticsService)manager).ForceSubmission();
            AnalyticsWorld.WaitFor(() => AnalyticsWorld.Received("ui viewed").Count > emau);
            // QueuedAnalyticsLineWithCount gives "event=count": one Git repo_open gives
            // "repository_interactions_git=1".
            Assert.Contains("repository_interactions_git=1", RecordingSubmitter.Submitted);
            Assert.Contains("all_active_repos_daily=0", RecordingSubmitter.Submitted);
        }

        [Fact]
        public void TheSummaryCountsAnInteractionWhoseFolderIsNoLongerARepository()
        {
            // The folder exists but holds no repository.
            var path = Directory.CreateTempSubdirectory("plain").FullName;
            AnalyticsWorld.Repo = new Repository { Path = path };
            var manager = AnalyticsWorld.Compose(true, typeof(RecordingSubmitter)).GetExportedValue<IAnalyticsDataManager>();
            ((IAnalyticsService)manager).Initialize();
            manager.AddInteraction("repo_open", "Path", path, "Type", "Git", "Remote Count", "0");
            manager.Save(true);

            var emau = AnalyticsWorld.Received("ui viewed").Count;
            ((IAnalyticsService)manager).ForceSubmission();
            AnalyticsWorld.WaitFor(() => AnalyticsWorld.Received("ui viewed").Count > emau);
            Assert.Contains("repository_interactions_git=1", RecordingSubmitter.Submitted);
        }

        [Fact]
        public void HeartBeatSendsOneUserActivityEventOnceTheIntervalHasPassed()
        {
            var service = AnalyticsWorld.Compose(true).GetExportedValue<IAnalyticsService>();
            // One hour ago is inside the interval, so the launch must only reschedule.
            AnalyticsWorld.Config.SetSettingValue("LastCheckedNews", DateTime.Now.AddHours(-1));
            AnalyticsWorld.Config.SaveSettings();
            var before = AnalyticsWorld.Received("\"UserActivity\"").Count;

            // Cleared so the wait sees only delays queued by this launch.
            TestDispatcher.Delays.Clear();
            service.LaunchHeartBeat();
            // TestDispatcher records a reschedule over five seconds without running it, so the
            // wait stops once it is queued.
            AnalyticsWorld.WaitFor(() => TestDispatcher.Delays.Any(d => d > TimeSpan.FromHours(10)));
            Assert.Equal(before, AnalyticsWorld.Received("\"UserActivity\"").Count);

            AnalyticsWorld.Config.SetSettingValue("LastCheckedNews", DateTime.Now.AddHours(-13));
            AnalyticsWorld.Config.SaveSettings();
            service.LaunchHeartBeat();
            AnalyticsWorld.WaitFor(() => AnalyticsWorld.Received("\"UserActivity\"").Count > before);
            var sent = AnalyticsWorld.Received("\"UserActivity\"").Skip(before).Single();
            Assert.Contains($"\"email_id\":\"{Hash}\"", sent);
            Assert.Contains($"\"user\":\"{AnalyticsWorld.AnonymousId}\"", sent);
            // Sending also moves LastCheckedNews to now.
            AnalyticsWorld.WaitFor(() => DateTime.Now - AnalyticsWorld.Config.GetSettingValue("LastCheckedNews", DateTime.MinValue) < TimeSpan.FromMinutes(1));
            ((AnalyticsDataManager)service).MauSubmissionServices.ToList().ForEach(s => s.StopMauSubmission().Wait());
        }

        [Fact]
        public void EMauPostsABatchAndSendsARefusedOneWithTheNext()
        {
            var emau = AnalyticsWorld.Compose(true).GetExportedValue<IMauSubmissionService>("EMauSubmissionService");
            var id = new[] { AnalyticsWorld.AnonymousId, "ui viewed" };
            var cache = Path.Combine(AnalyticsWorld.Config.SourceTreeDataFolder, "EMauCache.bson");
            // Starts without a batch kept from an earlier run.
            File.Delete(cache);
            var before = AnalyticsWorld.Received(id).Count;

            emau.ForceSubmission();
            AnalyticsWorld.WaitFor(() => AnalyticsWorld.Received(id).Count == before + 1);
            Assert.Contains($"\"userId\":\"{Hash}\"", AnalyticsWorld.Received(id).Last());

            lock (HostServer.Analytics.RefuseOnce) HostServer.Analytics.RefuseOnce.Add(AnalyticsWorld.AnonymousId);
            emau.ForceSubmission();
            // The refused batch is written to EMauCache.bson; stopping inside the wait lets the
            // cache be written before the check.
            AnalyticsWorld.WaitFor(() => { emau.StopMauSubmission().Wait(); return File.Exists(cache); });
            // A refused post is not counted among the received ones.
            Assert.Equal(before + 1, AnalyticsWorld.Received(id).Count);

            // A fresh service sends the kept batch and its own, hence two more, and then deletes
            // the cache.
            AnalyticsWorld.Compose(true).GetExportedValue<IMauSubmissionService>("EMauSubmissionService").ForceSubmission();
            AnalyticsWorld.WaitFor(() => AnalyticsWorld.Received(id).Count == before + 3);
            Assert.False(File.Exists(cache));
        }
    }

    /// <summary>A submission service that keeps what the analytics manager hands it.</summary>
    [Export(typeof(IAnalyticsSubmissionService)), PartNotDiscoverable]
    public class RecordingSubmitter : IAnalyticsSubmissionService
    {
        public static HostSystemStateInformation State;
        public static List<KeyValuePair<string, Dictionary<string, string>>> Stored = new List<KeyValuePair<string, Dictionary<string, string>>>();
        public static List<string> Submitted = new List<string>();

        /// <summary>
        /// MEF creates each instance, so the test reads what it kept through statics; each
        /// composition starts them empty.
        /// </summary>
        public RecordingSubmitter()
        {
            State = null;
            Stored.Clear();
            Submitted.Clear();
        }

        /// <summary>
        /// True only once InitialiseCache got a non-null state.
        /// </summary>
        public bool CacheIsInitialised => State != null;
        public bool AcceptingNewEvents => true;
        public string UploadDirectory => Path.GetTempPath();
        public string FileExtension => ".txt";
        public string FileSearchPattern => "*.txt";
        public bool InitialiseCache(HostSystemStateInformation state) => (State = state) != null;
        public bool StoreAnalyticsEvent(string @event, Dictionary<string, string> info) { Stored.Add(new KeyValuePair<string, Dictionary<string, string>>(@event, info)); return true; }
        /// <summary>
        /// Always names today's file, whether or not it exists.
        /// </summary>
        public IEnumerable<string> GetFiles() => new[] { QueuedAnalyticsFullFilePath(DateTime.Now) };
        public string QueuedAnalyticsFullFilePath(DateTime timeStamp) => Path.Combine(UploadDirectory, QueuedAnalyticsFileName(timeStamp));
        public string QueuedAnalyticsFileName(DateTime timeStamp) => "analytics-test-" + timeStamp.ToString("yyyyMMdd") + FileExtension;
        public DateTime QueuedDateFromFileName(string file) => AnalyticsHelper.QueuedSydneyDate();
        public string QueuedAnalyticsLineWithCount(string @event, int count) => @event + "=" + count;
        public bool SubmitAnalyticsEvents(DateTime timeStamp, List<string> events) { Submitted.AddRange(events); return true; }
        /// <summary>
        /// No file is ever gzipped.
        /// </summary>
        public bool QueuedGzipFile(string file, ref string targetFile) => false;
        public void QueuedUploadAndDeleteUnprocessedFiles() { }
        /// <summary>
        /// These throw so an unexpected path fails the test.
        /// </summary>
        public string QueuedAnalyticsLine(string @event, Dictionary<string, string> info) => throw new NotSupportedException();
        public string QueuedAnalyticsLineWithValueAndDate(string @event, string value, DateTime timeStamp) => throw new NotSupportedException();
        public string QueuedAnalyticsLineWithCountAndDate(string @event, int count, DateTime timeStamp) => throw new NotSupportedException();
        public bool UploadFile(string localFilePath, string date, string remoteFileName) => throw new NotSupportedException();
        public void ForceSubmission() { }
    }
}
