/*
 * Routes work to the thread of the running WPF application's dispatcher, either synchronously,
 * asynchronously or after a delay. Every member looks up Application.Current anew. When no
 * application exists, it logs an error and skips the work, returning null or default instead of a
 * result, so callers must handle those values.
 */
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SourceTree.Logging;

namespace SourceTree.Scheduler
{
    [Export(typeof(IDispatcher))]
    public class SourceTreeDispatcher : IDispatcher
    {
        private static ILogger Logger = ApplicationLogging.GetLogger(typeof(SourceTreeDispatcher));
        /// <summary>
        /// Read on every call, so it is null whenever Application.Current is null, for example
        /// before the application has started.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get
            {
                if (Application.Current == null)
                {
                    Logger.LogError("Unable to get Dispatcher Application.Current is null");
                    return null;
                }

                return Application.Current.Dispatcher;
            }
        }

        public Thread Thread
        {
            get
            {
                Dispatcher dispatcher = Dispatcher;
                if (dispatcher == null)
                {
                    Logger.LogError("Unable to get Thread dispatcher is null");
                    return null;
                }

                return Dispatcher.Thread;
            }
        }

        public void InvokeDelayedAction(TimeSpan delay, Action action)
        {
            // If the application's dispatcher is null, the action is not scheduled.
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                Logger.LogError("Unable to invoke delayed action [{0}] dispatcher is null", action);
                return;
            }
            // The timer is bound to this dispatcher, so Tick and therefore the action run on that
            // dispatcher's thread.
            DispatcherTimer dt = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            dt.Tick += (s, e) =>
            {
                // Stopping first makes the timer one-shot, so the action runs once even if it
                // throws or runs longer than the interval. Its exceptions are logged, not
                // rethrown.
                dt.Stop();
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, ex.Message);
                }
            };
            dt.Interval = delay;
            dt.Start();
        }

        public void Invoke(Action action)
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                Logger.LogError("Unable to invoke action [{0}] dispatcher is null", action);
                return;
            }

            Dispatcher.Invoke(action);
        }

        public Task InvokeAsync(Action action)
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                Logger.LogError("Unable to invoke async action [{0}] dispatcher is null", action);
                // Callers awaiting the result must check for null, since no task exists without a
                // dispatcher.
                return null;
            }
            return dispatcher.InvokeAsync(action).Task;
        }

        public TResult Invoke<TResult>(Func<TResult> func)
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                Logger.LogError("Unable to invoke func [{0}] dispatcher is null", func);
                // Without a dispatcher the caller gets default(TResult), such as 0 for int or null
                // for a reference type, which looks the same as a real result of that value.
                return default(TResult);
            }

            return dispatcher.Invoke(func);
        }
    }
}
