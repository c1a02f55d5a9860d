/*
 * Contract for asynchronous launch, pause and stop of a submission, plus a synchronous forced
 * submission.
 */
using System.Threading.Tasks;

namespace SourceTree.Analytics
{
    public interface IMauSubmissionService
    {
        Task LaunchMauSubmission();
        void ForceSubmission();
        Task PauseMauSubmission();
        Task StopMauSubmission();
    }
}
