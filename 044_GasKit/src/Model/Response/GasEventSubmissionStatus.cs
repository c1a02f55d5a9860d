/*
 * Holds the message text from a single-event submission response.
 */
namespace GasKit.Model.Response
{
    public class GasEventSubmissionStatus
    {
        public GasEventSubmissionStatus(string responseMessage)
        {
            ResponseMessage = responseMessage;
        }

        public string ResponseMessage { get; }
    }
}
