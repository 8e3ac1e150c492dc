using System;
using System.Threading.Tasks;

namespace jalridex.mdss.eventbus.common;
public abstract class EventBusServiceBase : IAsyncDisposable
{
    protected EventBusServiceBase(IEventBusFactory eventBusFactory)
    {
        // The factory's CreateEventBus must have finished first, or this constructor throws
        // InvalidOperationException.
        EventBus = eventBusFactory.GetEventBusInstance();
    }

    /// <summary>
    /// For services that own the bus: creates it on first use with the prefetch count read from
    /// the named environment variable, or takes the one already created.
    /// </summary>
    protected EventBusServiceBase(IEventBusFactory eventBusFactory, string prefetchCountEnvironmentVariable)
    {
        EventBus = eventBusFactory.CreateEventBus(new EventBusConfig(prefetchCountEnvironmentVariable)).GetAwaiter().GetResult();
    }

    protected IEventBus EventBus { get; }

    /// <summary>Answers the RPC named by the options with the callback, for shared handlers outside the service.</summary>
    public Task SubscribeRpc<TEvent, TResponse>(EventBusOptions options, Func<TEvent, CancellationToken, Task<TResponse>> callbackFunction,
        CancellationToken cancellationToken = default) where TEvent : EventBusInternalMessage where TResponse : RpcResponse =>
        EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);

    /// <summary>Handles the events named by the options with the callback, for shared handlers outside the service.</summary>
    public Task SubscribeMessage<TEvent>(EventBusOptions options, Func<TEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default) where TEvent : EventBusInternalMessage =>
        EventBus.Subscribe(options, callbackFunction, cancellationToken);

    /// <summary>Publishes the message with the options, for shared handlers outside the service.</summary>
    public Task PublishMessage<TEvent>(TEvent message, EventBusOptions options, CancellationToken cancellationToken = default)
        where TEvent : EventBusInternalMessage => EventBus.Publish(message, options, cancellationToken);

    public async ValueTask DisposeAsync()
    {
        // Disposing one service disposes the bus it shares with every other service created from
        // the same factory.
        await EventBus.DisposeAsync();
        GC.SuppressFinalize(this);
    }
}
