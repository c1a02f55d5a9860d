using System.ComponentModel.Composition;
using Microsoft.Extensions.Logging;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Scheduler;

namespace SourceTree.Diagnostics
{
    /// <summary>
    /// Logs every failed command and, when asked, shows it to the user as an error on the UI
    /// thread, with the command's error output as the details.
    /// </summary>
    [Export(typeof(IFailureHandler))]
    public class DefaultFailureHandler : IFailureHandler
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultFailureHandler));

        [ImportingConstructor]
        public DefaultFailureHandler(IDispatcher dispatcher, INotificationsManager notificationsManager)
        {
            Dispatcher = dispatcher;
            NotificationsManager = notificationsManager;
        }

        public IDispatcher Dispatcher { get; }

        public INotificationsManager NotificationsManager { get; }

        public void HandleGeneralTaskFailure(string path, string context, int exitCode, string errorOutput, bool displayToUser)
        {
            Logger.LogWarning("{0} failed with exit code {1} in [{2}]: {3}", context, exitCode, path, errorOutput);
            if (displayToUser)
            {
                var message = string.Format(Messages.CommandFailedFormat, context, exitCode);
                Dispatcher.InvokeAsync(() => NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, message, errorOutput));
            }
        }
    }
}
