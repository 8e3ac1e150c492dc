/*
 * Abstracts the message bus for this service. Four subscriptions register async callbacks, each of
 * which receives its event together with a cancellation token, and two publishers send completion
 * events. PostActionsService subscribes to all four on startup and publishes from its handlers.
 */
using jalridex.mdcs.eventbus;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.post.actions.service;

internal interface IEventBusService
{
    Task SubscribeToFileScannedEvent(
        Func<FileScannedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToFailedToScanFileEvent(
        Func<FailedToScanFileEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);
    
    Task SubscribeToShutDownPostActionsServiceEvent(
        Func<ShutDownPostActionsServiceEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Published after the scanned-file handlers finish without throwing, once the file has been
    /// marked available.
    /// </summary>
    Task PublishFilePostProcessedEvent(FilePostProcessedEvent message,
        CancellationToken cancellationToken = default);

    Task PublishRevertEncryptedFileCompleteEvent(RevertEncryptedFileCompleteEvent message,
        CancellationToken cancellationToken = default);

    Task SubscribeToRevertEncryptedFileStartEvent(Func<RevertEncryptedFileStartEvent, CancellationToken, Task> callBackFunction, CancellationToken cancellationToken = default);
}
