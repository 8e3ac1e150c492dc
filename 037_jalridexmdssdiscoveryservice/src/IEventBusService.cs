/*
 * Declares the message bus operations the discovery service uses, in three kinds. Publish methods
 * returning a plain Task send a message and yield no reply. Publish methods returning Task of a
 * response type are request and reply calls whose result the caller awaits. Subscribe methods hand
 * over a callback that receives a message and a cancellation token. Disposal is asynchronous
 * through IAsyncDisposable, so owners should await DisposeAsync to release the bus.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service
{
    public interface IEventBusService : IAsyncDisposable
    {
        /// <summary>
        /// Sends a message and returns no reply value; completion of the Task is the only result
        /// the caller gets.
        /// </summary>
        Task PublishRequestDiscoveryEvent(RequestDiscoveryEvent message, CancellationToken cancellationToken = default);
        Task PublishObjectNotScannedEvent(ObjectNotScannedEvent message, CancellationToken cancellationToken = default);

        /// <summary>
        /// Awaiting this yields the reply to the single-workflow request, unlike the plain Task
        /// publishes above.
        /// </summary>
        Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowEvent(GetSingleWorkflowRpcEvent message, CancellationToken cancellationToken = default);

        Task<GetScanWorkflowSnapshotsFromScanRpcResponse> PublishGetScanWorkflowSnapshotsFromScanEvent(GetScanWorkflowSnapshotsFromScanEvent message, CancellationToken cancellationToken = default);
        Task<GenerateObjectDownloadInformationRpcResponse> PublishGenerateDownloadObjectInformationRpcEvent(
            GenerateDownloadObjectInformationRpcEvent message,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes a callback for StartDiscoveryEvent, the same message type as
        /// SubscribeToFolderDiscoveryEvent; the signatures alone do not tell which messages reach
        /// each callback.
        /// </summary>
        Task SubscribeToStartDiscoveryEvent(
            Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToFolderDiscoveryEvent(
            Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToWebHookDiscoveryObjectEvent(
            Func<WebHookDiscoveryObjectEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToDiscoveryRequestFinishedEvent(
            Func<DiscoveryRequestFinishedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToObjectDiscoveryFinishedEvent(
            Func<ObjectDiscoveryFinishedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToObjectDiscoveryFailedEvent(
            Func<ObjectDiscoveryFailedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToDiscoveryCompletedEvent(
            Func<DiscoveryCompletedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Here the callback itself returns an ObjectDownloadInformationRpcResponse, so the
        /// subscriber answers requests instead of only consuming messages.
        /// </summary>
        Task SubscribeToDownloadObjectInformationGenerationRpcEvent(
            Func<RequestObjectDownloadInformationRpcEvent, CancellationToken, Task<ObjectDownloadInformationRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToScanStoppedEvent(
            Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToOnDemandDiscoveryEvent(
            Func<OnDemandDiscoveryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToOnDemandFilteredDiscoveryEvent(
         Func<OnDemandFilteredDiscoveryEvent, CancellationToken, Task> callbackFunction,
         CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a message with no reply, like the publishes at the top of the interface.
        /// </summary>
        Task PublishScanCompletedEvent(ScanCompletedEvent message, CancellationToken cancellationToken = default);
        Task<StorageDbQueryRpcResponse> PublishStorageDbQueryRpcEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default);
        Task<AccountDbQueryRpcResponse> PublishAccountDbQueryRpcEvent(AccountDbQueryEvent message, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a StartDiscoveryEvent, the message type that the two start and folder discovery
        /// subscriptions receive.
        /// </summary>
        Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default);

        Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default);

        Task<UpdateScanRpcResponse> PublishUpdateScanRpcEvent(UpdateScanEvent message, CancellationToken cancellationToken = default);
        Task<ProcessDeltaChangesRpcResponse> PublishProcessDeltaChangesRpcEvent(
            ProcessDeltaChangesRpcEvent message,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// The callback returns a GraphDeltaChangesRpcResponse, so the subscriber must produce a
        /// reply for each request.
        /// </summary>
        Task SubscribeToGraphDeltaChangesRpcEvent(
            Func<GraphDeltaChangesRpcEvent, CancellationToken, Task<GraphDeltaChangesRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default);

        Task SubscribeToReconfigureTelemetryEvent(
            Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This is the only member without a default for its cancellation token, so every caller
        /// must pass one.
        /// </summary>
        Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent objectReadyForScanEvent, CancellationToken cancellationToken);

        Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default);
    }
}
