using System;
using System.Threading;
using System.Threading.Tasks;

using SourceTree.Api.Utils;

namespace SourceTree.Scheduler
{
    /* This interface does not really belong here; SchedulerManager should
       evolve to be able to create a Scheduler, but that would require
       re-working SchedulerManager quite a bit, so for now, create this clean interface until
       SchedulerManager can be brought up-to-date and it can be part of SchedulerManager */
    [ExperimentalApi()]
    public interface IDispatcher
    {
        /// <summary>
        /// The thread that actions are marshalled onto.
        /// </summary>
        Thread Thread { get; }

        /// <summary>
        /// Queues the action to run on the dispatcher thread once the delay has passed.
        /// </summary>
        void InvokeDelayedAction(TimeSpan delay, Action action);

        void Invoke(Action action);

        Task InvokeAsync(Action action);

        /// <summary>
        /// Blocks the caller until the function returns on the dispatcher thread.
        /// </summary>
        TResult Invoke<TResult>(Func<TResult> func);
    }

    /// <summary>
    /// A process that can be started, paused and stopped as focus changes.
    /// </summary>
    public interface IInFocusProcess
    {
        Task Start();
        Task Pause();
        Task Stop();
    }
}
