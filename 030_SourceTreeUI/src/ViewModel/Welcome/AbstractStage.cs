/*
 * Defines the contract a wizard stage exposes, plus a base class that holds the shared services
 * and the Completed and InProgress flags with change notifications. Subclasses supply ordering,
 * title, button state, activation and finishing, and call Complete to end their work. CompareTo
 * lets a list of stages sort by OrderIndex.
 */
using ReactiveUI;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Analytics;
using SourceTree.ViewModel.Utils;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace SourceTree.UI.ViewModel.Welcome
{
    public interface IStage
    {
        /// <summary>
        /// Process the actual operation
        /// </summary>
        Task Activated();

        void Finish();

        void Skip();

        int OrderIndex { get; }

        string Title { get; }

        bool Completed { get; }

        bool InProgress { get; }

        bool NextButtonEnabled { get; }
    }
    
    public abstract class AbstractStage : CommandSink, IStage, IComparable
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractStage));

        private bool _completed;

        private bool _inProgress;

        public abstract void Finish();

        public abstract int OrderIndex { get; }

        public abstract string Title { get; }

        public abstract bool NextButtonEnabled { get; }

        public abstract Task Activated();

        /// <summary>
        /// Both flags start false, so a new stage counts as neither running nor done.
        /// </summary>
        public AbstractStage(
            INotificationsManager notificationsManager,
            IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => notificationsManager);
            Require.ArgumentNotNull(() => configurationManager);

            NotificationsManager = notificationsManager;
            ConfigurationManager = configurationManager;
            
            InProgress = false;
            Completed = false;
        }

        /// <summary>
        /// The two-argument constructor leaves AnalyticsDataManager null, so only stages built
        /// through this overload have it.
        /// </summary>
        public AbstractStage(
            INotificationsManager notificationsManager,
            IConfigurationManager configurationManager,
            IAnalyticsDataManager analyticsDataManager) : this(notificationsManager, configurationManager)
        {
            AnalyticsDataManager = analyticsDataManager;
        }

        /// <summary>
        /// Sorts by OrderIndex and breaks ties by case-insensitive type name, so stages with equal
        /// indexes still order consistently. Any object that is not an IStage compares as -1. For
        /// example, index 6000 against 5000 gives 1000, which places this stage after the other.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is IStage other))
            {
                return -1;
            }

            int diff = OrderIndex - other.OrderIndex;
            return diff != 0
               ? diff
               : string.Compare(
                   GetType().Name, other.GetType().Name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <see cref="IStage.Skip"/>
        public virtual void Skip()
        {
        }

        public bool Completed
        {
            get => _completed;
            protected set => this.RaiseAndSetIfChanged(ref _completed, value);
        }

        public bool InProgress
        {
            get => _inProgress;
            protected set => this.RaiseAndSetIfChanged(ref _inProgress, value);
        }

        public virtual bool CanSkip { get; } = false;

        /// <summary>
        /// Complete(false) clears InProgress but leaves Completed false, so the wizard, which
        /// advances only past completed stages, keeps showing this one.
        /// </summary>
        public void Complete(bool success)
        {
            InProgress = false;
            Completed = success;
        }

        public IConfigurationManager ConfigurationManager { get; }

        public INotificationsManager NotificationsManager { get; }

        public IAnalyticsDataManager AnalyticsDataManager { get; }
    }
}
