/*
 * Wraps the base class's EventBus for this service. It subscribes callbacks to the file-scanned,
 * failed-to-scan, shutdown and revert-encrypted-start events, and publishes the post-processed and
 * revert-complete events. Every method first checks cancellation, then looks up the event's
 * options by name through Events.GetOptions, then delegates to Subscribe or Publish.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.post.actions.service;

public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// Passes the base class the name of the prefetch-count setting. How that setting is read is
    /// decided by the base class.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) 
        : base(eventBusFactory, "RABBITMQ_POSTACTIONS_PREFETCH_COUNT")
    {
        
    }

    /// <summary>
    /// The callback receives each delivered event together with a cancellation token.
    /// </summary>
    public async Task SubscribeToFileScannedEvent(Func<FileScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscriptionEvent = Events.GetOptions(Events.Names.FileScannedEvent);
        
        await EventBus.Subscribe(subscriptionEvent, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToFailedToScanFileEvent(Func<FailedToScanFileEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscriptionEvent = Events.GetOptions(Events.Names.FailedToScanFileEvent);
        
        await EventBus.Subscribe(subscriptionEvent, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToShutDownPostActionsServiceEvent(Func<ShutDownPostActionsServiceEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var subscriptionEvent = Events.GetOptions(Events.Names.ShutDownPostActionsServiceEvent);

        await EventBus.Subscribe(subscriptionEvent, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Publishing uses the same name-based options lookup as subscribing.
    /// </summary>
    public async Task PublishFilePostProcessedEvent(FilePostProcessedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscriptionEvent = Events.GetOptions(Events.Names.FilePostProcessedEvent);

        await EventBus.Publish(message, subscriptionEvent, cancellationToken).ConfigureAwait(false);
    }
    
    public async Task PublishRevertEncryptedFileCompleteEvent(RevertEncryptedFileCompleteEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscriptionEvent = Events.GetOptions(Events.Names.RevertEncryptedFileComplete);
        
        await EventBus.Publish(message, subscriptionEvent, cancellationToken).ConfigureAwait(false);
    }
    
    public async Task SubscribeToRevertEncryptedFileStartEvent(Func<RevertEncryptedFileStartEvent, CancellationToken, Task> callBackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var subscriptionEvent = Events.GetOptions(Events.Names.RevertEncryptedFileStart);
        
        await EventBus.Subscribe(subscriptionEvent, callBackFunction, cancellationToken).ConfigureAwait(false);
    }
}
