/*
 * Builds an EventBus from a prefetch count, a host and an optional port, or returns an existing
 * instance.
 */
namespace jalridex.mdcs.eventbus
{
    public interface IEventBusFactory
    {
        EventBus CreateEventBus(ushort prefetchCount, string hostName, int? port);
        EventBus GetEventBusInstance();
    }
}
