/*
 * Declares the one messaging contract the scanning service talks to. It combines the
 * load-balancer, scan-pool and scan-instance contracts with operations specific to scanning.
 * Publish methods that return a plain Task send one-way events. Publish methods that return a
 * response type await a reply, so they act as request-response calls over the bus. Subscribe
 * methods register an asynchronous callback that receives each incoming event along with a
 * cancellation token, and every member's token defaults to none.
 */
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Because this interface inherits the three narrower contracts, one implementation can serve
/// classes that depend only on a subset of the bus operations.
/// </summary>
internal interface IEventBusService :
    ILoadBalancerEventBusService,
    IScanPoolEventBusService,
    IScanInstanceEventBusService
{
    Task PublishObjectScannedEvent(ObjectScannedEvent message, CancellationToken cancellationToken = default);
    Task PublishObjectGetScanInstanceResultEvent(ObjectGetScanInstanceResultEvent message, CancellationToken cancellationToken = default);
    Task PublishScanInstanceUnavailableEvent(ScanInstanceUnavailableEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// This call awaits a reply carrying download information, unlike the one-way publishes above
    /// it.
    /// </summary>
    Task<ObjectDownloadInformationRpcResponse> PublishDownloadInformationGenerationRpcEvent(RequestObjectDownloadInformationRpcEvent message, CancellationToken cancellationToken = default);
    Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowEvent(GetSingleWorkflowRpcEvent message, CancellationToken cancellationToken = default);
    Task<GetSingleScanInstanceResponse> PublishGetSingleScanInstanceEvent(GetSingleScanInstanceRpcEvent message, CancellationToken cancellationToken = default);
    Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// The same event type has three separate subscriptions, one per priority level, so a consumer
    /// that wants objects of every priority must register on all three.
    /// </summary>
    Task SubscribeToObjectReadyForScanEventHigh(Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToObjectReadyForScanEventMedium(Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToObjectReadyForScanEventLow(Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToObjectGetScanInstanceResultEvent(Func<ObjectGetScanInstanceResultEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToCancelFileEvent(Func<CancelFileEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task<StorageDbQueryRpcResponse> PublishStorageDbQueryRpcEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default);
    Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default); 
            
    /// <summary>
    /// The service both subscribes to and publishes this event type, so it produces and consumes
    /// archive result retrieval requests through the bus.
    /// </summary>
    Task SubscribeToRetrieveArchiveResultsEvent(Func<RetrieveArchiveResultsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishRetrieveArchiveResultsEvent(RetrieveArchiveResultsEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToProcessRemainingArchiveFilesEvent(Func<ProcessRemainingArchiveFilesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishProcessRemainingArchiveFilesEvent(ProcessRemainingArchiveFilesEvent message, CancellationToken cancellationToken = default);
    Task PublishFilePostProcessedEvent(FilePostProcessedEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// This call takes no message argument, so the request sends no payload from the caller.
    /// </summary>
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureEventBusEvent(Func<ReconfigureEventBusEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// This publishes the same event type that the three priority subscriptions consume.
    /// </summary>
    Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent message, CancellationToken cancellationToken = default);
}
