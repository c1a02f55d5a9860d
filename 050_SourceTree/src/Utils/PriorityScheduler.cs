/*
 * A TaskScheduler that puts tasks in a blocking collection drained by dedicated threads of one
 * priority, created when the first task is queued. Each thread waits for the next task and runs
 * it, so at most maximumConcurrencyLevel tasks run at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SourceTree.Utils
{
    /// <summary>
    /// Runs tasks on its own background threads of the given priority, at most
    /// maximumConcurrencyLevel at a time.
    /// </summary>
    public class PriorityScheduler : TaskScheduler
    {
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly ThreadPriority _priority;
        private readonly int _maximumConcurrencyLevel;
        private Thread[] _threads;

        public PriorityScheduler(ThreadPriority priority, int maximumConcurrencyLevel = 1)
        {
            _priority = priority;
            // Zero or a negative level becomes one thread.
            _maximumConcurrencyLevel = Math.Max(1, maximumConcurrencyLevel);
        }

        public override int MaximumConcurrencyLevel => _maximumConcurrencyLevel;

        protected override IEnumerable<Task> GetScheduledTasks() => _tasks;

        protected override void QueueTask(Task task)
        {
            // Added before the threads exist, so the first task waits in the collection until a
            // thread starts.
            _tasks.Add(task);

            if (_threads == null)
            {
                lock (_tasks)
                {
                    // Checked again under the lock so two first callers create only one set of
                    // threads.
                    if (_threads == null)
                    {
                        var threads = new Thread[_maximumConcurrencyLevel];
                        for (var i = 0; i < threads.Length; i++)
                        {
                            threads[i] = new Thread(() =>
                            {
                                // Blocks while the collection is empty; background threads do not
                                // keep the process alive.
                                foreach (var t in _tasks.GetConsumingEnumerable())
                                    TryExecuteTask(t);
                            })
                            {
                                Name = $"PriorityScheduler: {_priority} {i}",
                                Priority = _priority,
                                IsBackground = true
                            };
                            threads[i].Start();
                        }

                        _threads = threads;
                    }
                }
            }
        }

        /// <summary>
        /// Never inline, so each task runs on one of these threads at the chosen priority.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
    }
}
