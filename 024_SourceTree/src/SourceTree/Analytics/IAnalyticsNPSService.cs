/*
 * Adds asynchronous prompt, dismissal and submission calls to IAnalyticsService, where
 * SubmitNPSAsync returns a bool, plus a cancel count and an enabled flag.
 */
using System.Threading.Tasks;

namespace SourceTree.Analytics
{
    public interface IAnalyticsNPSService : IAnalyticsService
    {
        Task DismissPrompt();
        Task<bool> SubmitNPSAsync(int rating, string feedback, bool okayToContact,
                           string role, bool complete);
        Task PromptOrSendExistingNPSAsync();

        int NPSCancelCount { get; }

        bool IsEnabled { get; }
    }
}
