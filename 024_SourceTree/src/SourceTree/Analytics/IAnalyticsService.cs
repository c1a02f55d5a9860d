/*
 * Contract for enabling analytics asynchronously, for launch-time signals, for setup and for
 * forcing a submission.
 */
using System.Threading.Tasks;

namespace SourceTree.Analytics
{
    public interface IAnalyticsService
    {
        Task SetEnabled(bool enable);
        void LaunchSetUsedInHour(bool used);
        void LaunchHeartBeat();
        void Initialize();
        void ForceSubmission();
    }
}
