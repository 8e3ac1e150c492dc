/*
 * Declares the dispatcher's whole message-bus contract in three kinds of member: one-way publishes
 * that return a bare Task, request/reply calls whose Task carries an RpcResponse subtype, and
 * Subscribe methods that give the bus an async callback to run for each incoming message. Every
 * subscriber callback receives the message plus a CancellationToken. Callbacks that return an
 * RpcResponse subtype produce the reply to the sender. The generic Publish and PublishRpc cover
 * any EventBusInternalMessage that has no dedicated method. The interface is async-disposable, so
 * its owner should await DisposeAsync when finished.
 */
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.health.status;

namespace jalridex.mdcs.job.dispatcher;

public interface IEventBusService : IAsyncDisposable
{
    Task PublishDeleteScanEvent(DeleteScanEvent message, CancellationToken cancellationToken = default);
    Task PublishDeleteRtpScanEvent(DeleteRtpScanEvent message, CancellationToken cancellationToken = default);
    Task PublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default);
    Task PublishRefreshAllWorkflowsSupportedTechnologiesEvent(RefreshAllWorkflowsSupportedTechnologiesEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the publishes around it, this call yields an RpcResponse, so the caller awaits a
    /// reply and not just the send.
    /// </summary>
    Task<RpcResponse> PublishCleanupLogsRpcEvent(CleanupLogsRpcEvent message, CancellationToken cancellationToken = default);
    Task PublishComputeChartDataApiEvent(ComputeChartDataApiEvent message, CancellationToken cancellationToken = default);
    Task PublishLicenseDataApiEvent(LicenseDataApiEvent message, CancellationToken cancellationToken = default);
    Task<DeleteEmptyFoldersRpcResponse> PublishDeleteEmptyFoldersEvent(DeleteEmptyFoldersEvent message, CancellationToken cancellationToken = default);
    Task<UpdateScanRpcResponse> PublishUpdateScanRpcEvent(UpdateScanEvent message, CancellationToken cancellationToken = default);
    /// <summary>
    /// The callback returns a plain Task, so this handler has no reply to give back.
    /// </summary>
    Task SubscribeToScheduleJobEvent(Func<ScheduleJobToSchedulerEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Here the callback must produce a RemoveScansFromSchedulerRpcResponse, which is the answer
    /// returned for the incoming request.
    /// </summary>
    Task SubscribeToRemoveScansFromSchedulerEvent(Func<RemoveScansFromSchedulerEvent, CancellationToken, Task<RemoveScansFromSchedulerRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToLicenseValidationEvent(Func<LicenseValidationEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Generic request/reply for messages without a named wrapper. TR must derive from RpcResponse
    /// and have a parameterless constructor, so an implementation can create one itself.
    /// </summary>
    Task<TR> PublishRpc<T, TR>(T message, CancellationToken cancellationToken = default) where T : EventBusInternalMessage where TR : RpcResponse, new();
    Task PublishDiscoveryCompletedEvent(DiscoveryCompletedEvent message, CancellationToken cancellationToken = default);
    Task PublishScanCompletedEvent(ScanCompletedEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToGenerateScanStatisticsEvent(Func<GenerateScanStatisticsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishStartAccountAutodiscoveryEvent(StartAccountAutodiscoveryEvent message, CancellationToken cancellationToken = default);
    Task PublishUpdateWorkflowSnapShotsRemediationsStatisticsEvent(UpdateWorkflowSnapShotsRemediationsStatisticsEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToGenerateWorkflowRemediationsStatisticsEvent(Func<GenerateWorkflowSnapshotsRemediationsStatisticsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// This method and the next take the same GetScanEvent and reply types, so the method called
    /// decides which lookup runs, not the message class.
    /// </summary>
    Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default);
    Task<GetScanEventRpcResponse> PublishGetAllPaginatedScansRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default);
    Task<GetScheduledScanQueryEventRpcResponse> PublishGetScheduledScanQueryDbRpcEvent(ScheduledScanDbQueryEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToGraphSubscriptionEvent(Func<GraphSubscriptionEvent, CancellationToken, Task<GraphSubscriptionRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// One-way counterpart of PublishRpc: any EventBusInternalMessage can be sent, and the returned
    /// Task carries no reply.
    /// </summary>
    Task Publish<T>(T message, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

    /// <summary>
    /// This subscription and the next two have no default token, so every caller must pass one
    /// explicitly.
    /// </summary>
    Task SubscribeToBeginReEncryptionEvent(
        Func<BeginReEncryptionEvent, CancellationToken, Task> handler,
        CancellationToken cancellationToken);

    Task SubscribeToDataReEncryptionAcknowledgedEvent(
        Func<DataReEncryptionAcknowledgedEvent, CancellationToken, Task> handler,
        CancellationToken cancellationToken);

    Task SubscribeToStartAutodiscoveryJobOnDemandEvent(
        Func<StartAutodiscoveryJobOnDemandEvent, CancellationToken, Task> handler,
        CancellationToken cancellationToken);
    
    /// <summary>
    /// The fully qualified names tie these telemetry types to jalridex.mdss.eventbus, so a
    /// same-named type from another imported namespace cannot be picked up instead.
    /// </summary>
    Task SubscribeToReconfigureTelemetryEvent(
        Func<jalridex.mdss.eventbus.ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToGetTelemetryConfigEvent(
        Func<jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent, CancellationToken, Task<jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Fully qualified for the same reason as the telemetry members: the types must resolve to
    /// jalridex.mdss.eventbus.
    /// </summary>
    Task<jalridex.mdss.eventbus.GetDeploymentIdRpcResponse> PublishGetDeploymentIdRpcEvent(jalridex.mdss.eventbus.GetDeploymentIdEvent message, CancellationToken cancellationToken = default);
    Task PublishStatisticsAcknowledgementEvent(StatisticsAcknowledgementEvent message, CancellationToken cancellationToken = default);

    Task PublishScanReadyForExternalProcessingEvent(
        ScanReadyForExternalProcessingEvent message,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no cancellation token, unlike the other members, so a caller cannot abort a slow count
    /// through this call.
    /// </summary>
    Task<int> GetNumberOfMessagesInQueue(string queueName, MessagePriority priority);
    Task SubscribeToAddScheduledJobEvent(Func<AddScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);
    Task SubscribeToScheduledJobCompletionEvent(Func<ScheduledJobCompletionEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);
    /// <summary>
    /// The callback destination is a separate string argument, not part of the message, so each
    /// call names its own callback queue.
    /// </summary>
    Task PublishExecuteScheduledJobEvent(ExecuteScheduledJobEvent message, string callbackQueue, CancellationToken cancellationToken = default);
    /// <summary>
    /// The queue name comes before the message here, the reverse of
    /// PublishExecuteScheduledJobEvent.
    /// </summary>
    Task PublishJobCompletedCallback(string callbackQueue, JobCompletedCallbackEvent message, CancellationToken cancellationToken = default);
    Task SubscribeToExecutorHeartbeatEvent(Func<ExecutorHeartbeatEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);
}
