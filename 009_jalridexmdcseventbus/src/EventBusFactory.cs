/*
 * Opens a RabbitMQ connection synchronously, wraps it in a new EventBus and remembers that bus. A
 * null host becomes localhost. GetEventBusInstance returns the most recent bus, or null before the
 * first create.
 */
using RabbitMQ.Client;

namespace jalridex.mdcs.eventbus;

public sealed class EventBusFactory : IEventBusFactory
{
    private EventBus _eventBus;

    public EventBus CreateEventBus(ushort prefetchCount, string hostName, int? port = null)
    {
        var connectionFactory = new ConnectionFactory
        {
            HostName = hostName ?? "localhost",
            Port = port ?? AmqpTcpEndpoint.UseDefaultPort
        };

        _eventBus = new EventBus(connectionFactory.CreateConnectionAsync().GetAwaiter().GetResult(), prefetchCount);
        return _eventBus;
    }

    public EventBus GetEventBusInstance()
    {
        return _eventBus;
    }
}
