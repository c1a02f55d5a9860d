/*
 * Contract exposing the health-check, batch and single-event Refit APIs.
 */
using GasKit.Client;

namespace GasKit
{
    public interface IGasClient
    {
        IHealthCheckApi HealthCheck { get; }

        IEventsApi Events { get; }

        IEventApi Event { get; }
    }
}
