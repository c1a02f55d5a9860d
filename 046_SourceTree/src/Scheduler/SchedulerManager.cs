/*
 * Holds two long-lived PriorityScheduler instances and hands them out through read-only
 * properties, exported as the ISchedulerManager; both are created with the manager and never
 * replaced.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;
using SourceTree.Shared;
using SourceTree.Utils;

#endregion

namespace SourceTree.Scheduler
{
    [Export(typeof(ISchedulerManager))]
    public class SchedulerManager : ISchedulerManager
    {
        /// <summary>
        /// Runs at ThreadPriority.Highest with a maximum concurrency level of six, double that of
        /// the lower-priority scheduler.
        /// </summary>
        private readonly PriorityScheduler _highPriorityUiScheduler =
            new PriorityScheduler(ThreadPriority.Highest, maximumConcurrencyLevel: 6);

        private readonly PriorityScheduler _lowerPriorityUiScheduler =
            new PriorityScheduler(
                ThreadPriority.Lowest,
                maximumConcurrencyLevel: 3);

        [ImportingConstructor]
        public SchedulerManager() { }

        public PriorityScheduler LowerPriorityUiScheduler
        {
            get { return _lowerPriorityUiScheduler; }
        }

        public PriorityScheduler HighPriorityUiScheduler
        {
            get { return _highPriorityUiScheduler; }
        }
    }
}
