/*
 * Wraps the shared event bus for the discovery service. Each public method binds one event name to
 * either Subscribe or Publish. Both helpers check cancellation first, then resolve the name to
 * options through Events.GetOptions and call the underlying bus. The base class is built from the
 * bus factory and RabbitDiscoveryPrefetchCount, and the EventBus used here comes from it.
 */
namespace jalridex.mdcs.discovery.service;

/// <summary>
/// The discovery service's subscriptions and publications on the shared event bus.
/// </summary>
public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// The factory and RabbitDiscoveryPrefetchCount go straight to the base, which owns the
    /// EventBus that both helpers below call.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitDiscoveryPrefetchCount)
    {
    }

    public Task SubscribeToStartDiscoveryEvent(Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        => Subscribe(Events.StartDiscovery, callbackFunction, cancellationToken);

    public Task SubscribeToDiscoveryStoppedEvent(Func<DiscoveryStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        => Subscribe(Events.DiscoveryStopped, callbackFunction, cancellationToken);

    public Task SubscribeToStartSingleFileDiscoveryEvent(Func<StartSingleFileDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        => Subscribe(Events.StartSingleFileDiscovery, callbackFunction, cancellationToken);

    public Task SubscribeToShutDownDiscoveryServiceEvent(Func<ShutDownDiscoveryServiceEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        => Subscribe(Events.ShutDownDiscoveryService, callbackFunction, cancellationToken);

    public Task SubscribeToWebHookDiscoveryObjectEvent(Func<WebHookDiscoveryObjectEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        => Subscribe(Events.WebHookDiscoveryObject, callbackFunction, cancellationToken);

    public Task PublishFileDiscoveredEvent(FileDiscoveredEvent message, CancellationToken cancellationToken = default)
        => Publish(Events.FileDiscovered, message, cancellationToken);

    /// <summary>
    /// Publishes on the same WebHookDiscoveryObject event that
    /// SubscribeToWebHookDiscoveryObjectEvent listens on, so a message sent here reaches that
    /// event's subscribers again.
    /// </summary>
    public Task RePublishWebHookDiscoveryObjectEvent(WebHookDiscoveryObjectEvent message, CancellationToken cancellationToken = default)
        => Publish(Events.WebHookDiscoveryObject, message, cancellationToken);

    /// <summary>
    /// Throws OperationCanceledException before touching the bus if the token is already cancelled.
    /// The constraint limits callbacks to EventBusInternalMessage types.
    /// </summary>
    private Task Subscribe<T>(string eventName, Func<T, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        return EventBus.Subscribe(Events.GetOptions(eventName), callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Makes the same cancellation pre-check as Subscribe, and resolves the event name to options
    /// on every call instead of keeping them.
    /// </summary>
    private Task Publish<T>(string eventName, T message, CancellationToken cancellationToken) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        return EventBus.Publish(message, Events.GetOptions(eventName), cancellationToken);
    }
}
