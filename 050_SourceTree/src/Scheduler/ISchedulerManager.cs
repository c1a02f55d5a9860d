/*
 * Supplies two PriorityScheduler instances, one for lower-priority and one for high-priority UI
 * work.
 */
using SourceTree.Api.Utils;
using SourceTree.Utils;

namespace SourceTree.Scheduler
{
    [ExperimentalApi()]
    public interface ISchedulerManager
    {
        PriorityScheduler LowerPriorityUiScheduler { get; }

        PriorityScheduler HighPriorityUiScheduler { get; }
    }
}
