/*
 * Extends the event bus contract so implementations can also publish discovery request events.
 */
using jalridex.mdcs.common;
namespace jalridex.mdss.discovery;

public interface IEventBusServiceWithRequestDiscovery : IEventBusService
{
    Task PublishRequestDiscoveryEvent(RequestDiscoveryEvent message, CancellationToken cancellationToken = default);
}
