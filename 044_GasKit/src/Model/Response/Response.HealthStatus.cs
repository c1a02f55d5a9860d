/*
 * Holds a status string passed to its constructor; it cannot be changed afterwards.
 */
namespace GasKit.Model.Response
{
    public class HealthStatus
    {
        public HealthStatus(string status)
        {
            Status = status;
        }

        public string Status { get; }
    }
}
