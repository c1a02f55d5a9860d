/*
 * Collects usage analytics. It records which hours of each day the application was in use and
 * which repositories were opened, and it stores both as comma-separated files in the application
 * data folder. All other events go to the imported analytics submission services that accept them.
 * Per-day keys come from the current time converted to the "AUS Eastern Standard Time" zone and
 * cut back to midnight, so loading, recording, pruning and reporting must all use the same
 * day-start values. Most work runs as tasks on one low-priority scheduler, and the periodic
 * submission builds daily, weekly and monthly counts, prunes data older than a month and
 * reschedules itself through the dispatcher.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using Atlassian.Api.Hash;

using SourceTree.Utils;
using SourceTree.Scheduler;
using SourceTree.Model;
using SourceTree.Shared;
using SourceTree.Model.Dvcss;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Bookmarks;

using SourceTree.Web;

using SourceTree.Instances;
using SourceTree.Accounts;

using SourceTree.Configuration;

using SourceTree.CustomActions;
using SourceTree.Repositories;
using SourceTree.Dvcss;

using SourceTree.Logging;

namespace SourceTree.Analytics
{
    /// <summary>
    /// Exported to MEF under both interfaces, so one instance serves both roles. Composition sets
    /// its imports, and OnImportsSatisfied then sets the flag that Initialize checks, so a call to
    /// Initialize before that does nothing.
    /// </summary>
    [Export(typeof(IAnalyticsDataManager))]
    [Export(typeof(IAnalyticsService))]
    public class AnalyticsDataManager : IAnalyticsDataManager, IAnalyticsService, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Day-month-year format used both to write and to parse the date column of the two
        /// database files. Parsing uses the invariant culture, so changing this format makes rows
        /// in existing files fail to parse, and they are skipped without error.
        /// </summary>
        public const string ANALYTICS_FILE_DATE_FORMAT = "dd-MM-yyyy";

        /// <summary>
        /// Filled by MEF composition before OnImportsSatisfied runs; most members below use these
        /// without null checks.
        /// </summary>
        [Import]
        public IDispatcher Dispatcher { get; private set; }

        [Import]
        public IRepositoryManager RepositoryManager { get; private set; }
        [Import]
        public IConfigurationManager ConfigurationManager { get; private set; }
        [Import]
        public IBookmarkManager BookmarkManager { get; private set; }
        [Import]
        public ICustomActionsManager CustomActionsManager { get; private set; }
        [Import]
        public IDvcsManager DvcsManager { get; private set; }
        [Import]
        public IWebManager WebManager { get; private set; }
        [Import]
        public IInstanceManager InstanceManager { get; private set; }
        [Import]
        public IAccountManager AccountManager { get; private set; }
        [Import]
        public Api.Host.IHostManager HostManager { get; private set; }
        [Import]
        public IHashingService HashingService { get; private set; }

        /// <summary>
        /// The MAU submitters found by composition; LaunchHeartBeat starts each one and
        /// ForceSubmission forwards to each.
        /// </summary>
        [ImportMany]
        public IEnumerable<IMauSubmissionService> MauSubmissionServices { get; private set; }

        /// <summary>
        /// The analytics submitters found by composition. Each gets its own cache initialisation
        /// and its own self-rescheduling submission chain from StartAnalyticsServices, and general
        /// events are stored in each one that accepts them.
        /// </summary>
        [ImportMany]
        public IEnumerable<IAnalyticsSubmissionService> AnalyticsSubmissionServices { get; private set; }

        /// <summary>
        /// Hour-usage records keyed by day start; null means the usage file has not been loaded
        /// yet, and the property below loads it on first access.
        /// </summary>
        private IDictionary<DateTime, Usage> _allUsedInHours;
        /// <summary>
        /// True when the in-memory usage differs from the file; QueuedSave rewrites the usage file
        /// only while this is set and clears it after a successful write.
        /// </summary>
        private bool _allUsedInHoursDirty;

        /// <summary>
        /// Loads the usage file on first read. A valid line is a date followed by one field per
        /// hour, exactly 25 comma-separated fields; shorter or longer lines and lines with an
        /// unparseable date are skipped. Any hour field other than "1" counts as unused. The
        /// backing field is assigned before reading, so a failed or partial load is not retried:
        /// the error is logged and whatever was read so far stays in place.
        /// </summary>
        private IDictionary<DateTime, Usage> AllUsedInHours
        {
            get
            {
                if (_allUsedInHours == null)
                {
                    _allUsedInHours = new Dictionary<DateTime, Usage>();

                    string fullFilePath = QueuedAnalyticsUsageDatabaseFullFilePath();
                    try
                    {
                        if (!FileHelper.FileExists(fullFilePath))
                        {
                            // A missing file is not an error; the empty dictionary stays cached
                            // and fills as usage is recorded.
                            return _allUsedInHours;
                        }
                        
                        using (StreamReader fileReader = new StreamReader(fullFilePath))
                        {
                            string line = null;
                            while ((line = fileReader.ReadLine()) != null)
                            {
                                string[] splitRow = line.Split(new[] { ',' });
                                DateTime parsedDate;
                                if (splitRow.Length == 25 && DateTime.TryParseExact(splitRow[0], ANALYTICS_FILE_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate))
                                {
                                    // This reads through the property, which returns the partly
                                    // filled dictionary because the backing field is already set.
                                    // The first line for a date wins, and a repeated date marks
                                    // the data dirty so the next save writes the file back without
                                    // the duplicate.
                                    if (!AllUsedInHours.ContainsKey(parsedDate))
                                    {
                                        Usage day = new Usage(parsedDate);
                                        // Field i holds hour i-1, so field 1 is the hour after
                                        // midnight and field 24 is the last hour before the next
                                        // midnight; Usages is indexed by hour of day.
                                        for (int i = 1; i < splitRow.Length; i++)
                                        {
                                            bool used = splitRow[i].Equals("1");
                                            day.Usages[i - 1] = used;
                                        }

                                        _allUsedInHours.Add(parsedDate, day);
                                    }
                                    else
                                    {
                                        _allUsedInHoursDirty = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "ANALYTICS: Couldn't load file.");
                        return _allUsedInHours;
                    }
                }

                return _allUsedInHours;
            }
            set { _allUsedInHours = value; }
        }

        /// <summary>
        /// Repository interactions grouped by day start and then by repository path, so a path has
        /// at most one record per day; null means the interactions file has not been loaded.
        /// </summary>
        private IDictionary<DateTime, IDictionary<string, RepositoryInteractedWith>> _allRepositoriesInteractedWith = null;
        /// <summary>
        /// Set whenever an interaction is added, changed, moved or pruned; QueuedSave rewrites the
        /// interactions file only while this is set.
        /// </summary>
        private bool _allRepositoriesInteractedWithDirty;

        /// <summary>
        /// Loads the interactions file on first read. Each line holds the date, the path, the
        /// repository type as an integer and the remote count. A line needs at least those four
        /// fields, with a parseable date and parseable numbers, to be kept. As with the usage data,
        /// the dictionary is cached before reading, so an error leaves a partial result that is not
        /// reloaded.
        /// </summary>
        private IDictionary<DateTime, IDictionary<string, RepositoryInteractedWith>> AllRepositoriesInteractedWith
        {
            get
            {
                if (_allRepositoriesInteractedWith == null)
                {
                    _allRepositoriesInteractedWith = new Dictionary<DateTime, IDictionary<string, RepositoryInteractedWith>>();

                    string fullFilePath = QueuedAnalyticsInteractionsDatabaseFullFilePath();
                    if (!FileHelper.FileExists(fullFilePath))
                    {
                        return _allRepositoriesInteractedWith;
                    }

                    try
                    {
                        using (StreamReader fileReader = new StreamReader(fullFilePath))
                        {
                            string line = null;
                            while ((line = fileReader.ReadLine()) != null)
                            {
                                string[] splitRow = line.Split(new[] { ',' });
                                DateTime parsedDate;
                                int typeValue, remoteCountValue;
                                if (splitRow.Length >= 4 && DateTime.TryParseExact(splitRow[0], ANALYTICS_FILE_DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDate) && int.TryParse(splitRow[2], out typeValue) && int.TryParse(splitRow[3], out remoteCountValue))
                                {
                                    string path = splitRow[1];

                                    IDictionary<string, RepositoryInteractedWith> dateEntry;
                                    if (!_allRepositoriesInteractedWith.TryGetValue(parsedDate, out dateEntry))
                                    {
                                        dateEntry = new Dictionary<string, RepositoryInteractedWith>();
                                        
                                        // Several lines with the same date merge into one inner
                                        // dictionary.
                                        _allRepositoriesInteractedWith[parsedDate] = dateEntry;
                                    }

                                    // A repeated path on the same date keeps the first record;
                                    // unlike the usage loader this does not mark the data dirty.
                                    if (!dateEntry.ContainsKey(path))
                                    {
                                        RepositoryInteractedWith repoInteraction = new RepositoryInteractedWith(path, typeValue, remoteCountValue, parsedDate);
                                        dateEntry[path] = repoInteraction;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "ANALYTICS: error loading interaction db: {0}");
                    }
                }
                return _allRepositoriesInteractedWith;
            }
            set
            {
                _allRepositoriesInteractedWith = value;
            }
        }

        /// <summary>
        /// Minimum number of minutes between analytics submissions, read from settings on each
        /// access, default 180; it is also the base of the reschedule delay.
        /// </summary>
        public int Interval
        {
            get
            {
                return ConfigurationManager.GetSettingValue("AnalyticsSubmissionIntervalMinutes", 180);
            }
        }

        #region Save
        /// <summary>
        /// Low-priority scheduler shared by saves, usage and interaction recording, cache
        /// initialisation and submissions. The two dictionaries have no locks of their own, so
        /// changes to them are mostly queued here.
        /// </summary>
        private readonly PriorityScheduler _lowerPriorityAnalyticsScheduler = new PriorityScheduler(ThreadPriority.Lowest, 1);

        /// <summary>
        /// Queues QueuedSave on the analytics scheduler. With waitUntilDone the caller blocks until
        /// the write has finished or failed; the save itself logs and swallows its errors.
        /// </summary>
        public void Save(bool waitUntilDone)
        {
            Task task = Task.Factory.StartNew(QueuedSave, CancellationToken.None, TaskCreationOptions.None, _lowerPriorityAnalyticsScheduler);
            if (waitUntilDone)
            {
                task.Wait();
            }
        }
        #endregion

        #region Add Interaction
        /// <summary>
        /// Args are flat key/value pairs, for example "Type", "Git", "Remote Count", "2" gives two
        /// pairs, and an odd count is logged and dropped. The last interaction time is updated even
        /// while analytics are disabled, so HaveBeenInteractionsSince keeps working with collection
        /// turned off.
        /// </summary>
        public void AddInteraction(string @event, params string[] args)
        {
            LastInteractionTime = DateTime.Now;
            
            if(!_analyticsEnabled)
            {
                return;
            }

            if (args.Length % 2 != 0)
            {
                Logger.LogDebug("ANALYTICS: Failed to add interaction with event '{0}' and arguments '{1}'", @event, args);
                return;
            }

            LaunchAddInteraction(@event, args);
        }
        #endregion

        #region Interactions
        /// <summary>
        /// Cached copy of the "LastInteractionTime" setting. Null means it has not been read yet or
        /// no time is stored, and in both cases the getter reads the setting again.
        /// </summary>
        private DateTime? lastInteractionTime;

        /// <summary>
        /// The setter writes every change straight into the settings, including a value the getter
        /// has just read, but it does not call SaveSettings.
        /// </summary>
        public DateTime? LastInteractionTime
        {
            get
            {
                if (!lastInteractionTime.HasValue)
                {
                    LastInteractionTime = ConfigurationManager.GetSettingValue("LastInteractionTime", (DateTime?)null);
                }
                return lastInteractionTime;
            }
            private set
            {
                lastInteractionTime = value;
                ConfigurationManager.SetSettingValue("LastInteractionTime", lastInteractionTime);
            }
        }
        #endregion

        #region import dependencies

        /// <summary>
        /// Set by OnImportsSatisfied; Initialize refuses to start while it is false.
        /// </summary>
        private bool importsSatisfied = false;


        /// <summary>
        /// Returns the stored hash of the default identity account's email and computes it once
        /// when it is missing. The email is used if present, otherwise the username; it is hashed
        /// by HashingService, stored on the credentials and persisted by replacing the account with
        /// itself. Returns null when there is no account, no credentials, or neither an email nor a
        /// username.
        /// </summary>
        [System.Obsolete("Email Hashing is being replaced by host generated user UUIDs, but it is currently kept for backwards compatibility")]
        public string AnonymousEmailIdentity
        {
            get
            {
                var identityAccount = AccountManager.GetDefaultIdentityAccount();
                if (identityAccount == null)
                {
                    Logger.LogDebug("Unable to determine default identity account");
                    return null;
                }

                if (identityAccount.Credentials == null)
                {
                    Logger.LogDebug("Unable to determine default identity credentials");
                    return null;
                }

                if (string.IsNullOrWhiteSpace(identityAccount.Credentials.EmailHash))
                {
                    var email = !string.IsNullOrWhiteSpace(identityAccount.Credentials.Email) ? identityAccount.Credentials.Email : identityAccount.Credentials.Username;

                    if (string.IsNullOrWhiteSpace(email))
                    {
                        Logger.LogDebug("Unable to determine default identity email");
                        return null;
                    }

                    identityAccount.Credentials.EmailHash = HashingService.Hash(email);
                    AccountManager.ReplaceHostedAccount(identityAccount, identityAccount);
                }

                return identityAccount.Credentials.EmailHash;
            }
        }

        #endregion

        /// <summary>
        /// Resets the in-memory and stored last interaction time to null. After that,
        /// HaveBeenInteractionsSince returns false for any date until the next interaction.
        /// </summary>
        public void ClearLastInteractionTime()
        {
            LastInteractionTime = null;
        }

        /// <summary>
        /// True when the last interaction is at or after since. The nullable is boxed for
        /// DateTime.CompareTo(object), and a null boxes to null, which compares as less than any
        /// date, so with no recorded interaction the result is false.
        /// </summary>
        public bool HaveBeenInteractionsSince(DateTime since)
        {
            return since.CompareTo(LastInteractionTime) <= 0;
        }

        /// <summary>
        /// Stores the choice in the "AnalyticsHasAgreed" setting and saves settings at once.
        /// Enabling starts each submitter's cache initialisation and submission chain through
        /// StartAnalyticsServices. Disabling makes that call return straight away, and the
        /// recording methods then drop their input. Nothing is awaited, so the returned task has
        /// already completed when the method returns.
        /// </summary>
        public async Task SetEnabled(bool enable)
        {
            _analyticsEnabled = enable;
            ConfigurationManager.SetSettingValue("AnalyticsHasAgreed", enable);
            ConfigurationManager.SaveSettings();
            StartAnalyticsServices();
        }

        /// <summary>
        /// Each MAU submitter is started through the dispatcher after a two-second delay rather
        /// than directly on the calling thread.
        /// </summary>
        public void LaunchHeartBeat()
        {
            if (MauSubmissionServices == null)
            {
                Logger.LogError("Skipping launching MAU services as the list is null. Not expected to happen.");
                return;
            }
            foreach (var submitter in MauSubmissionServices)
            {
                Logger.LogDebug("Launch MAU service [{0}]", submitter.GetType());

                // Sleep for 2 seconds to not block the UI thread
                Dispatcher.InvokeDelayedAction(TimeSpan.FromSeconds(2), () =>
                {
                    submitter.LaunchMauSubmission();
                });
            }
        }

        /// <summary>
        /// Marks the current hour of the current day, in the converted time zone, as used; the work
        /// runs on the analytics scheduler. For a call at 14:20 converted time, Usages[14] of
        /// today's record is set. An hour that is already marked leaves the dirty flag untouched,
        /// so repeated calls within the hour cause no rewrite. Does nothing while analytics are
        /// disabled.
        /// </summary>
        public void LaunchSetUsedInHour(bool used)
        {
            if (!_analyticsEnabled)
            {
                return;
            }
            
            Task.Factory.StartNew(() =>
            {
                DateTime localiseTime = QueuedSydneyDate();
                DateTime day = ToDayDate(localiseTime);
                Usage currentUsage;

                if (AllUsedInHours.TryGetValue(day, out currentUsage))
                {
                    if (!currentUsage.Usages[localiseTime.Hour])
                    {
                        AllUsedInHours[day].Usages[localiseTime.Hour] = true;
                        _allUsedInHoursDirty = true;
                    }
                }
                else
                {
                    // A day with no record yet gets a new Usage built from the day and the current
                    // hour, stored under the same day-start key the loader uses.
                    Usage newDay = new Usage(day, localiseTime.Hour);
                    AllUsedInHours.Add(day, newDay);
                    _allUsedInHoursDirty = true;
                }
            }, CancellationToken.None, TaskCreationOptions.None, _lowerPriorityAnalyticsScheduler);
        }

        #region Startup
        /// <summary>
        /// Starts true, so recording works before Initialize; Initialize reads it from the
        /// "AnalyticsHasAgreed" setting and SetEnabled replaces it.
        /// </summary>
        private bool _analyticsEnabled = true;
        /// <summary>
        /// Time of the last completed submission run, loaded from "AnalyticsLastUploadDate". Null
        /// means there has been none, which makes the next submission due at once.
        /// </summary>
        private DateTime? _lastUploadAttemptDate = null;

        /// <summary>
        /// Must run after OnImportsSatisfied. Loads the enabled flag (default true) and the last
        /// upload time, clears both dirty flags, then starts the submitters.
        /// </summary>
        public void Initialize()
        {
            if (!importsSatisfied)
            {
                Logger.LogDebug("Attempted to start Analytics Service before it was ready");
                return;
            }

            _analyticsEnabled = ConfigurationManager.GetSettingValue("AnalyticsHasAgreed", true);
            _lastUploadAttemptDate = ConfigurationManager.GetSettingValue<DateTime?>("AnalyticsLastUploadDate", null);
            _allUsedInHoursDirty = false;
            _allRepositoriesInteractedWithDirty = false;

            StartAnalyticsServices();
        }

        /// <summary>
        /// Forces each MAU submitter. Then, when analytics are enabled, runs a full submission for
        /// each analytics submitter with sendAll set, so today's file is included. This runs
        /// synchronously on the caller's thread, ignores the interval, and does not prune data,
        /// record an upload time or reschedule.
        /// </summary>
        public void ForceSubmission()
        {
            foreach(var mauSubmissionService in MauSubmissionServices)
            {
                mauSubmissionService.ForceSubmission();
            }

            foreach (var analyticsSubmitter in AnalyticsSubmissionServices)
            {
                if (_analyticsEnabled)
                {
                    QueuedSubmitAnalytics(analyticsSubmitter, true);
                }
            }
        }

        public void OnImportsSatisfied()
        {
            importsSatisfied = true;
        }

        /// <summary>
        /// For each analytics submitter, queues cache initialisation and schedules its first
        /// submission attempt 60 seconds later. That attempt reschedules itself only when it passes
        /// its checks and submits.
        /// </summary>
        private void StartAnalyticsServices()
        {
            if (!_analyticsEnabled)
            {
                return;
            }

            foreach (var analyticsSubmitter in AnalyticsSubmissionServices)
            {
                Logger.LogDebug("Launch Analytics Submission Service [{0}]", analyticsSubmitter, Interval);

                LaunchAnalyticsEnabledInitialisation(analyticsSubmitter);

                Dispatcher.InvokeDelayedAction(TimeSpan.FromSeconds(60), () =>
                {
                    LaunchAnalyticsSubmission(analyticsSubmitter, false);
                });
            }
        }

        /// <summary>
        /// Returns at once when the submitter's cache is ready. Otherwise, on the analytics
        /// scheduler, it skips submitters that are not accepting events. It builds state
        /// information only when no queued file exists for today and the cache is still
        /// uninitialised. A failed initialisation is logged and left for LaunchAddInteraction to
        /// retry.
        /// </summary>
        public void LaunchAnalyticsEnabledInitialisation(IAnalyticsSubmissionService submitter)
        {
            if(submitter.CacheIsInitialised)
            {
                return;
            }

            HostSystemStateInformation newStateInfo = null;
            Task.Factory.StartNew(() =>
            {
                if (!submitter.AcceptingNewEvents)
                {
                    Logger.LogDebug("Analytics Sub. Service [{0}] is not accepting new events. Skipping", submitter);

                    return;
                }

                // create last day file to avoid taking 175ms to process on first user hit
                if (!FileHelper.FileExists(submitter.QueuedAnalyticsFullFilePath(QueuedSydneyDate())) && !submitter.CacheIsInitialised)
                {
                    if(newStateInfo == null)
                    {
                        newStateInfo = GetStateInformation();
                    }

                    // The cache check is repeated inside the task because other queued work may
                    // have initialised the cache after the check at the top of the method.
                    if (!submitter.InitialiseCache(newStateInfo))
                    {
                        Logger.LogError("Unable to initialize submission service cache.");
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, _lowerPriorityAnalyticsScheduler);
        }
        #endregion

        #region Write Interactions
        /// <summary>
        /// Prunes both stores to the days after the given one, then saves. The cutoff is 23:59:59
        /// of that day and the keys are midnights, so the cutoff day itself is dropped: with a
        /// cutoff day D, only keys from D+1 onward remain. Dirty flags are set only when something
        /// was removed, and QueuedSave then writes whichever store is dirty.
        /// </summary>
        protected void QueuedDeletePriorData(DateTime date)
        {
            DateTime dateEnd = QueuedDayEnd(date);
            Dictionary<DateTime, Usage> updatedUsedInHours = new Dictionary<DateTime, Usage>();

            foreach (Usage usage in AllUsedInHours.Values)
            {
                // Kept records are re-keyed by their own Date, and the ContainsKey check keeps the
                // first when two records share a Date.
                if (usage != null && usage.Date >= dateEnd)
                {
                    if (!updatedUsedInHours.ContainsKey(usage.Date))
                    {
                        updatedUsedInHours.Add(usage.Date, usage);
                    }
                }
            }

            // Comparing counts shows whether anything was removed without a second pass; an
            // unchanged count leaves the existing dictionary and its flag alone.
            if (updatedUsedInHours.Count != AllUsedInHours.Count)
            {
                AllUsedInHours = updatedUsedInHours;
                _allUsedInHoursDirty = true;
            }

            Dictionary<DateTime, IDictionary<string, RepositoryInteractedWith>> updatedRepoInteractions = new Dictionary<DateTime, IDictionary<string, RepositoryInteractedWith>>();

            foreach (var repoInteraction in AllRepositoriesInteractedWith)
            {
                DateTime date1 = repoInteraction.Key;
                if (date1 >= dateEnd)
                {
                    updatedRepoInteractions.Add(date1, repoInteraction.Value);
                }
            }

            if (updatedRepoInteractions.Count != AllRepositoriesInteractedWith.Count)
            {
                AllRepositoriesInteractedWith = updatedRepoInteractions;
                _allRepositoriesInteractedWithDirty = true;
            }

            QueuedSave();
        }

        /// <summary>
        /// Rewrites each dirty store in full, truncating the file with FileMode.Create. A usage
        /// line is the date plus one 0/1 field per entry of Usages, and it reloads only when Usages
        /// has 24 entries. An interaction line is the date, path, type and remote count. Errors are
        /// logged, and the failed store's dirty flag stays set, so a later save retries. A failure
        /// on the usage file also skips the interactions file for that save.
        /// </summary>
        protected void QueuedSave()
        {
            try
            {
                if (_allUsedInHoursDirty)
                {
                    using (FileStream file = new FileStream(QueuedAnalyticsUsageDatabaseFullFilePath(), FileMode.Create))
                    {
                        using (StreamWriter writer = new StreamWriter(file))
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (Usage day in AllUsedInHours.Values)
                            {
                                stringBuilder.AppendFormat("{0}", day.Date.ToString(ANALYTICS_FILE_DATE_FORMAT));
                                foreach (bool hour in day.Usages)
                                {
                                    stringBuilder.AppendFormat(",{0}", hour ? 1 : 0);
                                }
                                stringBuilder.AppendLine();
                            }

                            writer.Write(stringBuilder.ToString());
                        }
                    }
                    _allUsedInHoursDirty = false;
                }

                if (_allRepositoriesInteractedWithDirty)
                {
                    using (FileStream file = new FileStream(QueuedAnalyticsInteractionsDatabaseFullFilePath(), FileMode.Create))
                    {
                        using (StreamWriter writer = new StreamWriter(file))
                        {
                            foreach (var repoInteractionGroup in AllRepositoriesInteractedWith)
                            {
                                foreach (var repoInteraction in repoInteractionGroup.Value.Values)
                                {
                                    // The date is taken from the record rather than the group key,
                                    // and the path from the record's Path, so a move_repo rename
                                    // is written under the new path and becomes the key on the
                                    // next load.
                                    string dateString = repoInteraction.Date.ToString(ANALYTICS_FILE_DATE_FORMAT);
                                    string databaseLine = string.Format("{0},{1},{2},{3}", dateString, repoInteraction.Path, repoInteraction.Type, repoInteraction.RemoteCount);
                                    writer.WriteLine(databaseLine);
                                }
                            }
                        }
                    }
                    _allRepositoriesInteractedWithDirty = false;
                }
            }
            catch (FileNotFoundException f)
            {
                Logger.LogError(f, "ANALYTICS: Couldn't find save file.");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ANALYTICS: An error occurred attempting to save analytics file.");
            }
        }
        #endregion

        #region Analytics Database
        /// <summary>
        /// Records one open of a repository under today's day start. The first open of a path on a
        /// day creates the record, and later opens that day keep the type that was stored first.
        /// </summary>
        private void QueuedAddRepoInteraction(string path, int remoteCount, RepoType type)
        {
            DateTime newDay = QueuedDayStart(QueuedSydneyDate());
            IDictionary<string, RepositoryInteractedWith> newDayEntry = null;
            RepositoryInteractedWith thisInteraction = null;

            if (!AllRepositoriesInteractedWith.TryGetValue(newDay, out newDayEntry))
            {
                newDayEntry = new Dictionary<string, RepositoryInteractedWith>();
                AllRepositoriesInteractedWith.Add(newDay, newDayEntry);
            }

            if (!newDayEntry.TryGetValue(path, out thisInteraction))
            {
                thisInteraction = new RepositoryInteractedWith(path, (int)type, remoteCount, newDay);
                newDayEntry.Add(path, thisInteraction);
                _allRepositoriesInteractedWithDirty = true;
            }

            // if we already had this as a repo and it changed, override the last update
            if (thisInteraction.RemoteCount != remoteCount)
            {
                thisInteraction.RemoteCount = remoteCount;
                _allRepositoriesInteractedWithDirty = true;
            }
        }

        /// <summary>
        /// Runs on the analytics scheduler. Args are paired into a dictionary; a repeated key makes
        /// Add throw inside the task, so that event is lost. Events named "repo_open" and
        /// "move_repo" update the local interactions store, and every other event goes to each
        /// submitter that accepts new events.
        /// </summary>
        protected void LaunchAddInteraction(string @event, string[] argsToProcess)
        {
            if(!_analyticsEnabled)
            {
                return;
            }

            var args = argsToProcess;
            Task.Factory.StartNew(() =>
            {
                Dictionary<string, string> processedArgs = new Dictionary<string, string>();
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    processedArgs.Add(args[i], args[i + 1]);
                }

                // A "repo_open" event must carry a "Path" pair, since the indexer throws
                // otherwise. It is recorded only with a non-empty path, a RepoType name in "Type"
                // and an integer in "Remote Count". If parsing fails, the event is dropped rather
                // than forwarded to submitters.
                if (@event.Equals("repo_open"))
                {
                    string path = processedArgs["Path"];
                    RepoType type;
                    int remoteCount;
                    if (!string.IsNullOrEmpty(path) &&
                        processedArgs.ContainsKey("Type") &&
                        processedArgs.ContainsKey("Remote Count") &&
                        Enum.TryParse(processedArgs["Type"], out type) &&
                        int.TryParse(processedArgs["Remote Count"], out remoteCount))
                    {
                        QueuedAddRepoInteraction(path, remoteCount, type);
                        return;
                    }
                }
                else if (@event.Equals("move_repo"))
                {
                    // Only today's record for the old path is found. The record's Path changes
                    // while its inner dictionary key stays the old path.
                    if (processedArgs.ContainsKey("OldPath") && processedArgs.ContainsKey("NewPath"))
                    {
                        string existingPath = processedArgs["OldPath"];
                        string movePath = processedArgs["NewPath"];

                        RepositoryInteractedWith repo = QueuedCurrentRepoInteractedWithByPath(existingPath);
                        if (repo != null)
                        {
                            repo.Path = movePath;
                            _allRepositoriesInteractedWithDirty = true;
                        }
                    }
                    return;
                }
                else
                {
                    // State information is built lazily, at most once per event, and only when an
                    // accepting submitter still needs its cache initialised. A submitter whose
                    // initialisation fails misses this event.
                    HostSystemStateInformation newStateInfo = null;

                    foreach (var analyticsSubmitter in AnalyticsSubmissionServices)
                    {
                        if (!analyticsSubmitter.AcceptingNewEvents)
                        {
                            Logger.LogDebug("Analytics Sub. Service [{0}] is not accepting new events. Skipping", analyticsSubmitter);

                            continue;
                        }

                        if (!analyticsSubmitter.CacheIsInitialised)
                        {
                            if(newStateInfo == null)
                            {
                                newStateInfo = GetStateInformation();
                            }
                            if (!analyticsSubmitter.InitialiseCache(newStateInfo))
                            {
                                continue;
                            }
                        }

                        analyticsSubmitter.StoreAnalyticsEvent(@event, processedArgs);
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, _lowerPriorityAnalyticsScheduler);
        }
        #endregion

        #region Submit Analytics

        /// <summary>
        /// Midnight of the given date, with the same Year, Month and Day; the same result as
        /// QueuedDayStart.
        /// </summary>
        private static DateTime ToDayDate(DateTime since)
        {
            return new DateTime(since.Year, since.Month, since.Day, 0, 0, 0);
        }

        /// <summary>
        /// Returns null, not a task, when analytics are disabled or fewer than Interval minutes
        /// have passed since the last recorded run, so callers must handle a null result. Otherwise
        /// it queues a run that submits, prunes data older than a month and records the run time in
        /// settings. Through the dispatcher, that run then schedules the next attempt and saves
        /// settings.
        /// </summary>
        public Task LaunchAnalyticsSubmission(IAnalyticsSubmissionService submitter, bool sendAll)
        {
            if(!_analyticsEnabled)
            {
                Logger.LogDebug("Skipping Analytics Submission via [{0}]. Analytics Disabled", submitter);
                return null;
            }

            double lastSubmissionInMinutes = GetTimeSinceLastSubmission();
            if (lastSubmissionInMinutes < Interval)
            {
                Logger.LogDebug("Skipping Analytics Submission via [{0}]. Too soon [{1}] < [{2}]", submitter, lastSubmissionInMinutes, Interval);
                return null;
            }

            return Task.Factory.StartNew(() =>
            {
                Logger.LogDebug("Start Analytics Submission");
                // A false result, from an upload directory that cannot be created or a recorded
                // path that no longer maps to a repository, ends the run without pruning,
                // recording a time or scheduling another attempt.
                if(!QueuedSubmitAnalytics(submitter, sendAll))
                {
                    Logger.LogDebug("Exiting Analytics Submission.");

                    return;
                }

                // The cutoff is the day one month before now in the converted zone, and
                // QueuedDeletePriorData keeps only the days after it.
                var dateDeletePrior = QueuedSydneyDateForDate(DateTime.Now.AddMonths(-1));
                QueuedDeletePriorData(dateDeletePrior);

                _lastUploadAttemptDate = DateTime.Now;
                ConfigurationManager.SetSettingValue("AnalyticsLastUploadDate", _lastUploadAttemptDate);
                Logger.LogDebug("Record last MAU submission as [AnalyticsLastUploadDate={0}]", _lastUploadAttemptDate);

                Dispatcher.Invoke(() =>
                {
                    // Wait for the full period overlaying a buffer of 60 seconds to account for time differences
                    var interval = TimeSpan.FromMinutes(Interval).Add(TimeSpan.FromSeconds(60));

                    Logger.LogDebug("Rescheduled Analytics submission for [{0}] from now", interval);

                    // With the default Interval of 180, the next attempt comes 181 minutes later,
                    // just past the interval check it must pass.
                    Dispatcher.InvokeDelayedAction(interval, () =>
                    {
                        LaunchAnalyticsSubmission(submitter, false);
                    });

                    ConfigurationManager.SaveSettings();
                });
            }, CancellationToken.None, TaskCreationOptions.None, _lowerPriorityAnalyticsScheduler);
        }

        /// <summary>
        /// Minutes since the last recorded run. With no run recorded, it returns a very large
        /// number so that any configured Interval is exceeded and the first submission goes ahead.
        /// </summary>
        private double GetTimeSinceLastSubmission()
        {
            if (!_lastUploadAttemptDate.HasValue)
            {
                Logger.LogDebug("Upload has never been attempted so force one by ensuring it appears to be a long time since the last one.");
                return 99999999999;
            }
            return (DateTime.Now - _lastUploadAttemptDate.Value).TotalMinutes;
        }

        /// <summary>
        /// Creates the submitter's upload directory if needed, then processes each of its queued
        /// files. For each file it builds the app-interaction lines for that file's date, submits
        /// them, gzips the file, and deletes the original only when gzipping succeeded. A null from
        /// QueuedWriteAppInteractionsData aborts the whole run with false and leaves the remaining
        /// files for later. At the end, QueuedUploadAndDeleteUnprocessedFiles is called on the
        /// submitter.
        /// </summary>
        private bool QueuedSubmitAnalytics(IAnalyticsSubmissionService submitter, bool sendAll)
        {
            Logger.LogDebug("QueuedSubmitAnalytics");

            // The short-circuit tries to create the directory only when it is missing, and the
            // method returns false only when it is missing and cannot be created.
            if (!FileHelper.DirectoryExists(submitter.UploadDirectory) && !FileHelper.EnsurePathExists(submitter.UploadDirectory))
            {
                return false;
            }

            IEnumerable<string> allAnalyticsFilesFullFilePaths = submitter.GetFiles();
            string currentDateFileName = submitter.QueuedAnalyticsFileName(QueuedSydneyDate());
            foreach (var analyticsEvents in allAnalyticsFilesFullFilePaths)
            {
                DateTime analyticsDate = submitter.QueuedDateFromFileName(analyticsEvents);

                // Today's file is recognised by its name, built from the current converted date,
                // so it is left alone unless sendAll is set.
                if (!FileHelper.GetFileName(analyticsEvents).Equals(currentDateFileName) || sendAll)
                {
                    var writtenLines = QueuedWriteAppInteractionsData(submitter, analyticsDate);
                    if (writtenLines == null)
                    {
                        return false;
                    }
                    submitter.SubmitAnalyticsEvents(analyticsDate, writtenLines);

                    //Zip it up and delete to save room and transfer
                    string gzipOutputPath = null;
                    if (submitter.QueuedGzipFile(analyticsEvents, ref gzipOutputPath))
                    {
                        FileHelper.DeleteFile(analyticsEvents);
                    }
                }
            }

            submitter.QueuedUploadAndDeleteUnprocessedFiles();

            return true;
        }

        /// <summary>
        /// Current time converted to the "AUS Eastern Standard Time" zone; this decides what counts
        /// as today for all per-day keys.
        /// </summary>
        protected DateTime QueuedSydneyDate()
        {
            return QueuedSydneyDateForDate(DateTime.Now);
        }

        /// <summary>
        /// Converts with TimeZoneInfo.ConvertTime. When the zone lookup or the conversion throws,
        /// the date is returned unconverted, and day boundaries then follow it as given.
        /// </summary>
        protected DateTime QueuedSydneyDateForDate(DateTime date)
        {
            try
            {
                TimeZoneInfo sydneyTimeZone = TimeZoneInfo.FindSystemTimeZoneById("AUS Eastern Standard Time");
                return TimeZoneInfo.ConvertTime(date, sydneyTimeZone);
            }
            catch (Exception e)
            {
                Logger.LogDebug(e, "ANALYTICS: couldn't look up Sydney time zone, using local");
                return date;
            }
        }

        protected HostSystemStateInformation GetStateInformation()
        {
           return GetStateInformation(DateTime.Now);
        }

        /// <summary>
        /// Builds the snapshot that submitters use to initialise their caches, and returns null
        /// while analytics are disabled. It also makes sure a usage record exists for the
        /// snapshot's day and marks usage dirty, so the next save writes the file.
        /// </summary>
        internal HostSystemStateInformation GetStateInformation(DateTime datePoint)
        {
            if (!_analyticsEnabled)
            {
                return null;
            }

            DateTime localiseTime = QueuedSydneyDateForDate(datePoint);
            //Saving in hour segments is unnecessary - trimming in day segments
            DateTime newDay = QueuedDayStart(localiseTime);
            if (!AllUsedInHours.ContainsKey(newDay)) //this can happen if generating analytics immediately
            {
                Usage currentDayEntry = new Usage(newDay);
                AllUsedInHours.Add(newDay, currentDayEntry);
            }
            _allUsedInHoursDirty = true;

            // Counts of repositories by type and by SVN interop, plus remote counts per host key.
            // The fixed keys start at zero so they are present in every snapshot.
            int totalGitCount = 0;
            int totalHgCount = 0;

            int gitSvnInteropCount = 0;
            int hgSvnInteropCount = 0;
            Dictionary<string, int> remoteCounts = new Dictionary<string, int>()
            {
                { "bitbucket", 0 },
                { "stash", 0 },
                { "github", 0 },
                { UndefinedHostAnalyticsName, 0 }
            };
            Dictionary<string, string> totalRemotes = new Dictionary<string, string>();

            List<string> owners = new List<string>();

            // For each repository, remotes are removed from totalRemotes as they are attributed,
            // in three passes: remote project links first, then the URL host matched against
            // single-instance hosts, then against SCM account domains. Whatever is left counts
            // under UndefinedHostAnalyticsName. For example, a repository with three remotes adds
            // one to the host id of the account linked to the first remote. It adds one to the id
            // of the host whose canonical domain matches the second remote's URL, and one to
            // "other" for the unknown third.
            RepositoryManager?.GetAllRepositories()?
                .Where(r => r != null)
                .ToList()
                .ForEach(repo =>
                {
                    switch (repo.RepoType)
                    {
                        case RepoType.Git:
                            totalGitCount++;
                            if (repo.Handler.HasSvnInterop(repo.Path))
                            {
                                gitSvnInteropCount++;
                            }
                            break;
                        case RepoType.Mercurial:
                            totalHgCount++;
                            if (repo.Handler.HasSvnInterop(repo.Path))
                            {
                                hgSvnInteropCount++;
                            }
                            break;
                        default:
                            break;
                    }

                    if(repo.Handler != null)
                    {
                        totalRemotes = repo.Handler.GetRemoteRepositories(repo.Path);
                    }

                    // A link's remote is counted only if it is still in totalRemotes. A link with
                    // an account id counts under that account's host id, which may add a new key,
                    // and a link without one counts under the fixed key for its link type. Every
                    // link's username is added to owners, whether or not its remote matched.
                    if (repo.HasRemoteProjectLinks)
                    {
                        foreach (var owner in repo.RemoteProjectLinks)
                        {
                            owners.Add(owner.Username);
                            if (totalRemotes.Remove(owner.RemoteName))
                            {
                                if (!string.IsNullOrEmpty(owner.AccountId))
                                {
                                    var account = AccountManager.GetAccount<IAccount>(owner.AccountId);
                                    if (account != null)
                                    {
                                        int count;
                                        if (remoteCounts.TryGetValue(account.HostInstance.Host.AnalyticsId, out count))
                                        {
                                            remoteCounts[account.HostInstance.Host.AnalyticsId] = count + 1;
                                        }
                                        else
                                        {
                                            remoteCounts.Add(account.HostInstance.Host.AnalyticsId, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    switch (owner.Type)
                                    {
                                        case RemoteProjectLinkType.Bitbucket:
                                            remoteCounts["bitbucket"]++;
                                            break;
                                        case RemoteProjectLinkType.GitHub:
                                            remoteCounts["github"]++;
                                            break;
                                        case RemoteProjectLinkType.Stash:
                                            remoteCounts["stash"]++;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }

                    // The key list is copied because matches remove entries from totalRemotes
                    // during the loop. The ContainsKey check stops a remote that one host has
                    // already matched from being looked up again.
                    if (totalRemotes.Any())
                    {
                        foreach (var remoteName in totalRemotes.Keys.ToList())
                        {
                            HostManager?
                                .GetHosts<ISingleInstanceHost>()
                                .ToList()
                                .ForEach(h =>
                                {
                                    var hostCanonicalDomain = h.CanonicalDomain;
                                    var hostAnalyticsName = h.AnalyticsId;
                                    if (totalRemotes.ContainsKey(remoteName))
                                    {
                                        ParseRemoteDomainAsHost(totalRemotes[remoteName], remoteName, totalRemotes, remoteCounts, hostCanonicalDomain, hostAnalyticsName);
                                    }
                                });
                        }
                    }

                    if (totalRemotes.Any())
                    {
                        foreach (var remoteName in totalRemotes.Keys.ToList())
                        {
                            AccountManager?
                                .GetAccounts<IScmAccount>()
                                .ToList()
                                .ForEach(account =>
                                {
                                    var hostCanonicalDomain = account.HostInstance.Domain;
                                    var hostAnalyticsName = account.HostInstance.Host.AnalyticsId;
                                    if (totalRemotes.ContainsKey(remoteName))
                                    {
                                        ParseRemoteDomainAsHost(totalRemotes[remoteName], remoteName, totalRemotes, remoteCounts, hostCanonicalDomain, hostAnalyticsName);
                                    }
                                });
                        }
                    }

                    remoteCounts[UndefinedHostAnalyticsName] += totalRemotes.Count;
                });

            // Version of the assembly that called this method.
            Version version = Assembly.GetCallingAssembly().GetName().Version;
            string osVersion = Environment.OSVersion.ToString();
            string language = CultureInfo.CurrentCulture.Name;
            string override_language = ConfigurationManager.GetSettingValue("Language", string.Empty);
            if (!string.IsNullOrEmpty(override_language))
            {
                language = override_language;
            }

            // View modes default to 0 and 1 when unset.
            int statusView = ConfigurationManager.GetSettingValue("FileStatusViewMode", 0);
            int stagingView = ConfigurationManager.GetSettingValue("FileStatusStagingViewMode", 1);
            int? customActionsCount = CustomActionsManager?.CustomActions?.Count;
            // Only a setting value of 1 means the system installation; any other value, including
            // the default -1, reports "embedded".
            string gitConfiguration = ConfigurationManager.GetSettingValue("GitWhichOne", -1) == 1 ? "system" : "embedded";
            string hgConfiguration = ConfigurationManager.GetSettingValue("HgWhichOne", -1) == 1 ? "system" : "embedded";

            Dictionary<string, string> dvcsVersions = new Dictionary<string, string>();

            // Only DVCS tools that are available and have a handler contribute, keyed by
            // lowercased acronym with the version number the handler reports.
            foreach (var dvcs in DvcsManager.Dvcses)
            {
                if (!dvcs.IsAvailable)
                {
                    Logger.LogDebug("Dvcs [{0}] is not currently avaliable");
                    continue;
                }

                var dvcsHandler = dvcs.GetHandler();
                if (dvcsHandler == null)
                {
                    Logger.LogError("Handler unavailable for DVCS [{0}]", dvcs.Name);
                    continue;
                }
                string dvcsVersion = dvcsHandler.GetVersionNumber();

                dvcsVersions.Add(dvcs.Acronym.ToLower(), dvcsVersion);
            }

            int? bookmarkCount = BookmarkManager?.Bookmarks?.Count;

            // resolution is sent empty, and missing custom action or bookmark managers report
            // zero.
            return new HostSystemStateInformation(
                timeStamp: localiseTime,
                osVersion: osVersion,
                resolution: "",
                cultureInfo: CultureInfo.CurrentCulture,
                sourceTreeLanguage: language,
                version: version,
                totalGitCount: totalGitCount,
                totalHgCount: totalHgCount,
                gitSvnInteropCount: gitSvnInteropCount,
                hgSvnInteropCount: hgSvnInteropCount,
                remoteCounts: remoteCounts,
                fsViewMode: statusView,
                stagingMode: stagingView,
                owners: owners,
                customActionCount: customActionsCount ?? 0,
                embeddedOrSystemGit: gitConfiguration,
                embeddedOrSystemHg: hgConfiguration,
                bookmarkCount: bookmarkCount ?? 0,
                dvcsVersionDetails: dvcsVersions
            );
        }

        /// <summary>
        /// Only remotes whose URL parses as an absolute URI can be matched to a host; others stay
        /// in totalRemotes and end up counted as undefined.
        /// </summary>
        private static void ParseRemoteDomainAsHost(string remoteUrl, string remoteName, Dictionary<string, string> totalRemotes, Dictionary<string, int> remoteCounts, string hostDomain, string hostId)
        {
            if (Uri.TryCreate(remoteUrl, UriKind.Absolute, out Uri remoteUri))
            {
                IdentifyRemoteDomain(remoteName, remoteUri, totalRemotes, remoteCounts, hostDomain, hostId);
            }
        }

        /// <summary>
        /// Counts a remote under hostName when the URI host equals hostDomain, ignoring case. The
        /// remote is also removed from totalRemotes so no other host can claim it, and a host id
        /// seen for the first time is added with a count of 1.
        /// </summary>
        private static void IdentifyRemoteDomain(string remoteName, Uri remoteUri, Dictionary<string, string> totalRemotes, Dictionary<string, int> remoteCounts, string hostDomain, string hostName)
        {
            if (remoteUri.Host.Equals(hostDomain, StringComparison.InvariantCultureIgnoreCase) && totalRemotes.Remove(remoteName))
            {
                if (!remoteCounts.Keys.Contains(hostName))
                {
                    remoteCounts.Add(hostName, 1);
                }
                else
                {
                    remoteCounts[hostName]++;
                }
            }
        }

        /// <summary>
        /// Builds the per-period lines for one submission date. The windows are the day itself, the
        /// seven day starts from date-6 through date, and the thirty from date-29 through date, all
        /// inclusive. Interactions are grouped per host key through each repository's remote
        /// project links. Each period emits two lines per non-empty host plus two totals, then four
        /// repository-type lines for the day and one daily_usage line follow. Returns null when a
        /// recorded path no longer maps to a repository.
        /// </summary>
        protected List<string> QueuedWriteAppInteractionsData(IAnalyticsSubmissionService submitter, DateTime date)
        {
            Logger.LogDebug("Create App Interactions Events.");
            DateTime dateStart = QueuedDayStart(date);
            DateTime dayStart = QueuedDayStart(date.AddDays(-6));
            DateTime monthStart = QueuedDayStart(date.AddDays(-29));

            List<string> lines = new List<string>();

            List<RepositoryInteractedWith> interactionsByDay = QueuedRepoInteractionsByDay(dateStart);
            List<RepositoryInteractedWith> interactionsByWeek = QueuedRepoInteractionsByPeriod(dayStart, dateStart);
            List<RepositoryInteractedWith> interactionsByMonth = QueuedRepoInteractionsByPeriod(monthStart, dateStart);

            Dictionary<string, List<RepositoryInteractedWith>> interactionsByPeriods = new Dictionary<string, List<RepositoryInteractedWith>>();
            interactionsByPeriods.Add("daily", interactionsByDay);
            interactionsByPeriods.Add("weekly", interactionsByWeek);
            interactionsByPeriods.Add("monthly", interactionsByMonth);

            // Repositories resolved once are reused across the three periods, since the same path
            // appears in several windows.
            Dictionary<string, Repository> cachedRepos = new Dictionary<string, Repository>();

            //with the remaining repositories, which ones are bitbucket, and which are not? This will be in a list of lists
            foreach (var thisInteractionPeriodAndInteractions in interactionsByPeriods)
            {
                string thisInteractionPeriodKey = thisInteractionPeriodAndInteractions.Key;
                List<RepositoryInteractedWith> interactionsForPeriod = thisInteractionPeriodAndInteractions.Value;

                Dictionary<string, List<string>> interactionsPerHost = new Dictionary<string, List<string>>()
                {
                    { "bitbucket", new List<string>() },
                    { "stash", new List<string>() },
                    { "github", new List<string>() }
                };

                foreach (var repoInteraction in interactionsForPeriod)
                {
                    Repository repo;
                    // The IsRepo check leaves non-repositories uncached, so they are checked again
                    // and skipped in each period.
                    if (!cachedRepos.TryGetValue(repoInteraction.Path, out repo))
                    {
                        repo = RepositoryManager.GetRepositoryForPath(repoInteraction.Path);
                        if (repo == null) //can't find path - dodgy file I reckon. Abort
                        {
                            return null;
                        }
                        else if (!RepositoryManager.IsRepo(repo.Path))
                        {
                            continue;
                        }

                        cachedRepos.Add(repoInteraction.Path, repo);
                    }

                    if (repo.HasRemoteProjectLinks)
                    {
                        foreach (var owner in repo.RemoteProjectLinks)
                        {
                            if (!string.IsNullOrEmpty(owner.AccountId))
                            {
                                var account = AccountManager.GetAccount<IAccount>(owner.AccountId);
                                if (account != null)
                                {
                                    List<string> identifiers;
                                    if (interactionsPerHost.TryGetValue(account.HostInstance.Host.AnalyticsId, out identifiers))
                                    {
                                        identifiers.Add(owner.Identifier);
                                    }
                                    else
                                    {
                                        interactionsPerHost.Add(account.HostInstance.Host.AnalyticsId, new List<string>() { owner.Identifier });
                                    }
                                }
                            }
                            else
                            {
                                switch (owner.Type)
                                {
                                    case RemoteProjectLinkType.Bitbucket:
                                        interactionsPerHost["bitbucket"].Add(owner.Identifier);
                                        break;
                                    case RemoteProjectLinkType.GitHub:
                                        interactionsPerHost["github"].Add(owner.Identifier);
                                        break;
                                    case RemoteProjectLinkType.Stash:
                                        interactionsPerHost["stash"].Add(owner.Identifier);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                // The total adds up link identifiers, so a repository with two links counts twice
                // and one without links does not count at all. For example, daily interactions
                // with one repository linked once to each of two hosts give two lines for each
                // host, each with count 1, and totals of 2.
                int distinctCount = 0;
                foreach (var interactionPerHost in interactionsPerHost)
                {
                    if (interactionPerHost.Value.Count != 0)
                    {
                        lines.Add(submitter.QueuedAnalyticsLineWithCount(string.Format("repo_interactions_{0}_{1}", thisInteractionPeriodKey, interactionPerHost.Key), interactionPerHost.Value.Count));
                        lines.Add(submitter.QueuedAnalyticsLineWithCount(string.Format("distinct_repo_interactions_{0}_{1}", thisInteractionPeriodKey, interactionPerHost.Key), interactionPerHost.Value.Count));
                        distinctCount += interactionPerHost.Value.Count;
                    }
                }

                lines.Add(submitter.QueuedAnalyticsLineWithCount(string.Format("all_active_distinct_repos_{0}", thisInteractionPeriodKey), distinctCount));
                lines.Add(submitter.QueuedAnalyticsLineWithCount(string.Format("all_active_repos_{0}", thisInteractionPeriodKey), distinctCount));
            }

            //within yesterday we had x interactions and y individual ones
            int today_totalGitCount = 0;
            int today_totalHgCount = 0;
            int today_totalGitSvnInteropCount = 0;
            int today_totalHgSvnInteropCount = 0;
            // Counts are per record, and because records are keyed by path within a day, the daily
            // window holds at most one record per path. Interop counting looks the repository up
            // again, and only for paths whose directory still exists.
            foreach (RepositoryInteractedWith interactionToday in interactionsByDay)
            {
                switch (interactionToday.Type)
                {
                    case (int)RepoType.Git:
                        today_totalGitCount++;
                        break;
                    case (int)RepoType.Mercurial:
                        today_totalHgCount++;
                        break;

                    default:
                        break;
                }

                if (FileHelper.DirectoryExists(interactionToday.Path))
                {
                    Repository repo = RepositoryManager.GetRepositoryForPath(interactionToday.Path);
                    if (repo.Handler != null && repo.Handler.HasSvnInterop(repo.Path))
                    {
                        if (repo.RepoType == RepoType.Git)
                        {
                            today_totalGitSvnInteropCount++;
                        }
                        else if (repo.RepoType == RepoType.Mercurial)
                        {
                            today_totalHgSvnInteropCount++;
                        }
                    }
                }
            }

            lines.Add(submitter.QueuedAnalyticsLineWithCount("repository_interactions_git", today_totalGitCount));
            lines.Add(submitter.QueuedAnalyticsLineWithCount("repository_interactions_hg", today_totalHgCount));
            lines.Add(submitter.QueuedAnalyticsLineWithCount("repo_interop_interactions_git", today_totalGitSvnInteropCount));
            lines.Add(submitter.QueuedAnalyticsLineWithCount("repo_interop_interactions_hg", today_totalHgSvnInteropCount));

            int dailyUsageAmount = 0;
            // For a day with no stored record, QueuedUsageByDay supplies a freshly constructed
            // Usage, and its hour flags are summed the same way.
            Usage dayUsage = QueuedUsageByDay(date);
            foreach (bool hourUsed in dayUsage.Usages)
            {
                dailyUsageAmount += hourUsed ? 1 : 0;
            }

            lines.Add(submitter.QueuedAnalyticsLineWithCount("daily_usage", dailyUsageAmount));

            return lines;
        }
        #endregion

        #region Database Queuing
        /// <summary>
        /// Sums the records of each day start from start's day up to, but not including, end. For a
        /// start on day D at 15:00 and an end at midnight of D+3, days D, D+1 and D+2 are summed.
        /// </summary>
        protected int QueuedRepoInteractionTotalCountByPeriodExclusive(DateTime start, DateTime end)
        {
            int total = 0;
            for (DateTime day = QueuedDayStart(start); day < end; day = day.AddDays(1))
            {
                IDictionary<string, RepositoryInteractedWith> outForDay;

                if (AllRepositoriesInteractedWith.TryGetValue(day, out outForDay))
                {
                    total += outForDay.Count;
                }
            }
            return total;
        }

        /// <summary>
        /// Walks from start in one-day steps while at or before end and collects every record
        /// stored under those exact keys. Keys are midnights, so a start with a time of day matches
        /// nothing.
        /// </summary>
        internal List<RepositoryInteractedWith> QueuedRepoInteractionsByPeriod(DateTime start, DateTime end)
        {
            List<RepositoryInteractedWith> interactionsOut = new List<RepositoryInteractedWith>();
            for (DateTime currentDay = start; currentDay <= end; currentDay = currentDay.AddDays(1))
            {
                IDictionary<string, RepositoryInteractedWith> outForDay;

                if (AllRepositoriesInteractedWith.TryGetValue(currentDay, out outForDay))
                {
                    interactionsOut.AddRange(outForDay.Values);
                }
            }

            return interactionsOut;
        }

        /// <summary>
        /// The end is 23:59:59, so only the day start itself is visited and one day's records are
        /// returned.
        /// </summary>
        internal List<RepositoryInteractedWith> QueuedRepoInteractionsByDay(DateTime date)
        {
            DateTime start = QueuedDayStart(date);
            DateTime end = QueuedDayEnd(date);
            return QueuedRepoInteractionsByPeriod(start, end);
        }

        /// <summary>
        /// Returns the stored record for the day, or a new Usage for that day that is not added to
        /// the store.
        /// </summary>
        internal Usage QueuedUsageByDay(DateTime date)
        {
            DateTime start = QueuedDayStart(date);

            Usage foundUseLog;
            if (AllUsedInHours.TryGetValue(start, out foundUseLog))
            {
                return foundUseLog;
            }

            return new Usage(start);
        }

        /// <summary>
        /// Looks only at today's records in the converted zone, so a path opened only on earlier
        /// days gives null.
        /// </summary>
        internal RepositoryInteractedWith QueuedCurrentRepoInteractedWithByPath(string path)
        {
            DateTime newDay = QueuedDayStart(QueuedSydneyDate());

            IDictionary<string, RepositoryInteractedWith> result;
            RepositoryInteractedWith resultRepoInteraction;
            if(AllRepositoriesInteractedWith.TryGetValue(newDay, out result) && result.TryGetValue(path, out resultRepoInteraction))
            {
                return resultRepoInteraction;
            }

            return null;
        }
        #endregion

        #region Processing Analytics
        /// <summary>
        /// Cuts the value back to midnight, keeping only the date; this is the value used as every
        /// per-day key.
        /// </summary>
        protected DateTime QueuedDayStart(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
        }

        /// <summary>
        /// Last whole second of the day; used as the inclusive end for day lookups and as the
        /// pruning cutoff.
        /// </summary>
        protected DateTime QueuedDayEnd(DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        /// <summary>
        /// The usage store is the file "AnalyticsUsage.db" in the application data folder, written
        /// as plain comma-separated text.
        /// </summary>
        protected string QueuedAnalyticsUsageDatabaseFullFilePath()
        {
            return FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "AnalyticsUsage.db");
        }

        protected string QueuedAnalyticsInteractionsDatabaseFullFilePath()
        {
            return FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "AnalyticsInteractions.db");
        }

        /// <summary>
        /// Builds a label from the type's string form; no lookup of known sources is made.
        /// </summary>
        protected string DeriveUiSource(Type source)
        {
            return $"Unknown Source: {source}";
        }

        /// <summary>
        /// Maps the four handled view modes to display labels; any other mode gives an empty
        /// string.
        /// </summary>
        protected string DeriveCurrentRepoView(RepoViewMode repoView)
        {
            switch (repoView)
            {
                case RepoViewMode.FileStatus:
                    return "File List";
                case RepoViewMode.Log:
                    return "Log";
                case RepoViewMode.Search:
                    return "Search";
                case RepoViewMode.Stash:
                    return "Stash";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Host key for remotes that no link, host or account could be matched to; it is also
        /// seeded at zero in the remote counts.
        /// </summary>
        public const string UndefinedHostAnalyticsName = "other";
        #endregion

        /// <summary>
        /// Static logger shared by all instances.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AnalyticsDataManager));
    }
}
