/*
 * Lazily builds one shared EventBus over a RabbitMQ connection and hands it out afterwards.
 * CreateEventBus must finish before GetEventBusInstance is called. Once an instance exists, later
 * CreateEventBus calls return it and ignore the config they pass.
 */
using RabbitMQ.Client;

namespace jalridex.mdss.eventbus.common;

public sealed class EventBusFactory : IEventBusFactory, IDisposable
{
    private readonly SemaphoreSlim _initializationLock = new(1, 1);
    private EventBus? _eventBus;

    public async Task<EventBus> CreateEventBus(EventBusConfig eventBusConfig, CancellationToken cancellationToken = default)
    {
        // This check takes no lock. The second check inside the lock stops two concurrent first
        // callers from each opening a connection.
        if (_eventBus is not null)
        {
            return _eventBus;
        }

        await _initializationLock.WaitAsync(cancellationToken);
        try
        {
            if (_eventBus is not null)
            {
                return _eventBus;
            }

            var result = await EventBus.CreateAsync(
                await RabbitMqConnectionHelper.CreateConnection(new ConnectionFactory
                {
                    Uri = eventBusConfig.RabbitMqUri,
                    ConsumerDispatchConcurrency = (ushort)eventBusConfig.ConsumerConcurrency
                }, eventBusConfig, cancellationToken),
                eventBusConfig);
            _eventBus = result;
            return _eventBus;
        }
        finally
        {
            _initializationLock.Release();
        }
    }

    public EventBus GetEventBusInstance()
    {
        return _eventBus ?? throw new InvalidOperationException(
            "EventBus instance is not created. Call CreateEventBus first.");
    }

    /// <summary>
    /// Returns null instead of throwing when no bus has been created yet.
    /// </summary>
    public IEventBusReconfigurable? GetReconfigurableInstance() => _eventBus;

    public void Dispose()
    {
        // Only the lock is disposed here; the EventBus is not.
        _initializationLock.Dispose();
    }
}
