/*
 * Adapts the email-based MAU submission service to the in-focus process contract, so that focus
 * changes start, pause or stop periodic submission. The composition container supplies the service
 * exported under the name "EMauSubmissionService". Start logs and swallows any launch failure,
 * including cancellation, while Pause and Stop let exceptions propagate.
 */
using System;
using System.Composition;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Atlassian.AnalyticsService.Client;
using Atlassian.AnalyticsService.Client.Model;
using Atlassian.AnalyticsService.Client.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceTree.Analytics;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Logging;
using SourceTree.Onboarding;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.Web;
using Sourcetree.Analytics.Emau.Model;
using Event = Atlassian.AnalyticsService.Client.Model.Event;
namespace Sourcetree.Analytics.Emau
{
    [Export(typeof(IInFocusProcess))]
    public class EMauInFocusProcess : IInFocusAnalyticsProcess
    {
        private IMauSubmissionService _mauSubmissionService;

        private ILogger Logger { get; } = ApplicationLogging.CreateLogger<EMauInFocusProcess>();
        [ImportingConstructor]
        public EMauInFocusProcess([Import("EMauSubmissionService")] IMauSubmissionService mauSubmissionService)
        {
            if (mauSubmissionService == null)
            {
                throw new ArgumentNullException(nameof(mauSubmissionService));
            }

            _mauSubmissionService = mauSubmissionService;
        }
        /// <summary>
        /// In the shown service, launching only creates the cancellation token and starts a timer,
        /// so errors caught here come from that setup and not from submissions that later run on
        /// the timer.
        /// </summary>
        public async Task Start()
        {
            try
            {
                await _mauSubmissionService.LaunchMauSubmission();
            }
            catch (TaskCanceledException tce)
            {
                Logger.LogError(tce, "Launch cancelled");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Launch failed");
            }
        }

        /// <summary>
        /// Pause cancels and stops the timer but leaves any failed batch in memory only; Stop also
        /// writes it to disk.
        /// </summary>
        public async Task Pause()
        {
            await _mauSubmissionService.PauseMauSubmission();
        }

        public async Task Stop()
        {
            await _mauSubmissionService.StopMauSubmission();
        }
    }
}
