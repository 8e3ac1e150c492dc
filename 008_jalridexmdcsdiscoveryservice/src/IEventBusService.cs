/*
 * Sets out discovery's contract with the event bus: five subscriptions, each taking a callback
 * that receives the typed event and a cancellation token, plus two publications.
 */
namespace jalridex.mdcs.discovery.service;

public interface IEventBusService
{
    Task SubscribeToStartDiscoveryEvent(Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDiscoveryStoppedEvent(Func<DiscoveryStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToStartSingleFileDiscoveryEvent(Func<StartSingleFileDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToShutDownDiscoveryServiceEvent(Func<ShutDownDiscoveryServiceEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Paired with RePublishWebHookDiscoveryObjectEvent, which sends on this same event in
    /// EventBusService, so one service can both receive and resend webhook objects.
    /// </summary>
    Task SubscribeToWebHookDiscoveryObjectEvent(Func<WebHookDiscoveryObjectEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishFileDiscoveredEvent(FileDiscoveredEvent message, CancellationToken cancellationToken = default);
    Task RePublishWebHookDiscoveryObjectEvent(WebHookDiscoveryObjectEvent message, CancellationToken cancellationToken = default);
}
