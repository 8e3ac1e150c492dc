/*
 * Builds the RabbitMQ event bus from an EventBusConfig and keeps it for later lookup.
 * CreateEventBus opens a connection using the config's URI and consumer dispatch concurrency,
 * wraps it in an EventBus and stores it, replacing any earlier one. GetEventBusInstance throws
 * until that has happened.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RabbitMQ.Client;

namespace jalridex.mdss.eventbus.common;

public sealed class ExternalEventBusFactory : IExternalEventBusFactory, IEventBusFactory, IDisposable
{
    private readonly SemaphoreSlim _initializationLock = new(1, 1);
    private EventBus _eventBus;

    public async Task<EventBus> CreateEventBus(EventBusConfig eventBusConfig, CancellationToken cancellationToken = default)
    {
        // The semaphore lets only one CreateEventBus call build a bus at a time. A cancellation
        // while waiting throws before the lock is taken.
        await _initializationLock.WaitAsync(cancellationToken);

        try
        {
            var testFactory = new ConnectionFactory
            {
                Uri = eventBusConfig.RabbitMqUri,
                ConsumerDispatchConcurrency = (ushort)eventBusConfig.ConsumerConcurrency
            };

            var connection = await RabbitMqConnectionHelper.CreateConnection(testFactory, eventBusConfig, cancellationToken);
            var newEventBus = await EventBus.CreateAsync(connection, eventBusConfig);
            _eventBus = newEventBus;

            return _eventBus;
        }
        finally
        {
            // Released in finally so that a failed connection does not leave later callers
            // blocked.
            _initializationLock.Release();
        }
    }

    public EventBus GetEventBusInstance()
    {
        return _eventBus ?? throw new InvalidOperationException("EventBus instance is not created. Call CreateEventBus first.");
    }

    public IEventBusReconfigurable GetReconfigurableInstance()
    {
        return _eventBus;
    }

    public void Dispose()
    {
        _initializationLock.Dispose();
    }
}
