/*
 * Declares the message-bus contract that the workflow manager uses to receive and send events.
 * Subscribe methods take a callback that gets the event and a cancellation token. Where the
 * callback's Task carries a response type, that value is what the handler hands back for the
 * event; where it is a bare Task, the handler returns nothing. Publish methods send an outgoing
 * message: those returning a Task of a response type let the caller await a reply, and the others
 * complete without one. The interface extends IAsyncDisposable, so its owner disposes it
 * asynchronously once subscribing and publishing are done.
 */
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal interface IEventBusService : IAsyncDisposable
{
    /// <summary>
    /// The workflow add, update, delete and get subscriptions share one shape: the callback gets
    /// the incoming event and a token and must return the response object for that event, so a
    /// handler needs a result object for every event it accepts.
    /// </summary>
    Task SubscribeToAddWorkflowEvent(Func<AddWorkflowEvent, CancellationToken, Task<AddWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateWorkflowEvent(Func<UpdateWorkflowEvent, CancellationToken, Task<UpdateWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteWorkflowEvent(Func<DeleteWorkflowEvent, CancellationToken, Task<DeleteWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetSingleWorkflowEvent(Func<GetSingleWorkflowEvent, CancellationToken, Task<GetSingleWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// The event type here is the plural GetMultipleWorkflowsEvent while the method name is
    /// singular, so search for both when tracing it.
    /// </summary>
    Task SubscribeToGetMultipleWorkflowEvent(Func<GetMultipleWorkflowsEvent, CancellationToken, Task<GetMultipleWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToSetDefaultWorkflowEvent(Func<SetDefaultWorkflowEvent, CancellationToken, Task<SetDefaultWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportWorkflowEvent(Func<ImportWorkflowEvent, CancellationToken, Task<ImportWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// These two snapshot subscriptions drop the Event suffix from their method names but keep the
    /// same reply-returning callback shape.
    /// </summary>
    Task SubscribeToGetScanWorkflowSnapshotsFromScan(Func<GetScanWorkflowSnapshotsFromScanEvent, CancellationToken, Task<GetScanWorkflowSnapshotsFromScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetScanWorkflowSnapshotById(Func<GetScanWorkflowSnapshotByIdEvent, CancellationToken, Task<GetScanWorkflowSnapshotByIdRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Refreshing one workflow's supported technologies returns a response object, while the
    /// all-workflows variant that follows takes a bare Task callback and produces no reply.
    /// </summary>
    Task SubscribeToRefreshWorkflowSupportedTechnologiesEvent(Func<RefreshWorkflowSupportedTechnologiesEvent, CancellationToken, Task<RefreshWorkflowSupportedTechnologiesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRefreshAllWorkflowsSupportedTechnologiesEvent(Func<RefreshAllWorkflowsSupportedTechnologiesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bare Task callback: the handler reacts to the scan instance update and hands nothing back.
    /// </summary>
    Task SubscribeToScanInstanceUpdatedEvent(Func<ScanInstanceUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Snapshot remediation statistics appear in both directions: an update event type is received
    /// here, and a separate generate event type is sent by the publish method below.
    /// </summary>
    Task SubscribeToUpdateWorkflowSnapShotsRemediationsStatisticsEvent(Func<UpdateWorkflowSnapShotsRemediationsStatisticsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task PublishGenerateWorkflowSnapShotsRemediationsStatisticsEvent(GenerateWorkflowSnapShotsRemediationsStatisticsEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// In the scan lifecycle group, the create RTP, configure RTP, update and start callbacks
    /// return response objects, whereas the delete, delete RTP and stop callbacks return a bare
    /// Task.
    /// </summary>
    Task SubscribeToCreateRtpScanEvent(Func<CreateRtpScanEvent, CancellationToken, Task<CreateRtpScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToConfigureRtpScanEvent(Func<ConfigureRtpScanEvent, CancellationToken, Task<ConfigureRtpScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToUpdateScanEvent(Func<UpdateScanEvent, CancellationToken, Task<UpdateScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToDeleteScanEvent(Func<DeleteScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToDeleteRtpScanEvent(Func<DeleteRtpScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToStartScanEvent(Func<StartScanEvent, CancellationToken, Task<StartScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// The stop subscription receives StopScanEvent, while PublishStopScanEvent sends the different
    /// ScanStoppedEvent type, so the outgoing message is not the incoming one passed back.
    /// </summary>
    Task SubscribeToStopScanEvent(Func<StopScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Scan completion is received as ScanCompletedEvent; the separate ScanCompletedFanoutEvent
    /// type is what this service publishes.
    /// </summary>
    Task SubscribeToScanCompletedEvent(Func<ScanCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToGetScanEvent(Func<GetScanEvent, CancellationToken, Task<GetScanEventRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// The scheduled scan add, update, delete and query callbacks all return responses; the query's
    /// response type is GetScheduledScanQueryEventRpcResponse, not a name built from its event
    /// type.
    /// </summary>
    Task SubscribeToCreateScheduledScanEvent(Func<CreateScheduledScanEvent, CancellationToken, Task<CreateScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToUpdateScheduledScanEvent(Func<UpdateScheduledScanEvent, CancellationToken, Task<UpdateScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToDeleteScheduledScanEvent(Func<DeleteScheduledScanEvent, CancellationToken, Task<DeleteScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToScheduledScanDbQueryEvent(Func<ScheduledScanDbQueryEvent, CancellationToken, Task<GetScheduledScanQueryEventRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Remediation callbacks return AddRemediationResponse and its siblings, whose names lack Rpc,
    /// but the handler still returns an object for each event.
    /// </summary>
    Task SubscribeToAddRemediationEvent(Func<AddRemediationEvent, CancellationToken, Task<AddRemediationResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToUpdateRemediationEvent(Func<UpdateRemediationEvent, CancellationToken, Task<UpdateRemediationResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToDeleteRemediationEvent(Func<DeleteRemediationEvent, CancellationToken, Task<DeleteRemediationResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToGetRemediationsEvent(Func<GetRemediationsEvent, CancellationToken, Task<GetRemediationsResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starting discovery is fire-and-forget from this interface: the task completes with no result
    /// to inspect.
    /// </summary>
    Task PublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default);

    Task PublishStopScanEvent(ScanStoppedEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the general RpcResponse type rather than one named for the test event.
    /// </summary>
    Task<RpcResponse> PublishTestScanInstanceEvent(TestScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<StorageDbQueryRpcResponse> PublishStorageDbQueryEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default);

    Task<AccountDbQueryRpcResponse> PublishAccountDbQueryEvent(AccountDbQueryEvent message, CancellationToken cancellationToken = default);

    Task PublishGenerateScanStatisticsEvent(GenerateScanStatisticsEvent message, CancellationToken cancellationToken = default);

    Task PublishReportGeneratedEvent(ReportGeneratedEvent message, CancellationToken cancellationToken = default);

    Task<DeleteEmptyFoldersRpcResponse> PublishDeleteEmptyFolderEvent(DeleteEmptyFoldersEvent message, CancellationToken cancellationToken = default);

    Task<GraphSubscriptionRpcResponse> PublishGraphSubscriptionEvent(GraphSubscriptionEvent message, CancellationToken cancellationToken = default);

    Task PublishScanCompletedFanoutEvent(ScanCompletedFanoutEvent message, CancellationToken cancellationToken = default);

    Task<ValidateStoragePartitionRpcResponse> PublishValidateStoragePartitionEvent(ValidateStoragePartitionEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// The re-encrypt, promote and rollback subscriptions cover three record sets: account workflow
    /// snapshots, account remediations and workflow snapshot remediations. There are nine in all,
    /// each with a bare Task callback, and the snapshot-related event types include Scan in their
    /// names where the method names omit it.
    /// </summary>
    Task SubscribeToReEncryptAccountWorkflowSnapshotsEvent(Func<ReEncryptAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToPromoteAccountWorkflowSnapshotsEvent(Func<PromoteAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRollbackAccountWorkflowSnapshotsEvent(Func<RollbackAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToReEncryptAccountRemediationsEvent(Func<ReEncryptAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToPromoteAccountRemediationsEvent(Func<PromoteAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRollbackAccountRemediationsEvent(Func<RollbackAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    // Handlers for workflow snapshot remediations events
    Task SubscribeToReEncryptWorkflowSnapshotRemediationsEvent(Func<ReEncryptScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToPromoteWorkflowSnapshotRemediationsEvent(Func<PromoteScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRollbackWorkflowSnapshotRemediationsEvent(Func<RollbackScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task PublishDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no message argument, only a token, so the caller supplies no payload and gets back a
    /// GetTelemetryConfigRpcResponse.
    /// </summary>
    Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
    
    Task SubscribeToStatisticsAcknowledgementEvent(Func<StatisticsAcknowledgementEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// TriggerStatisticsOrchestrationEvent is both published by this method and handled by the
    /// subscription after it, with the same message type in both directions.
    /// </summary>
    Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToTriggerStatisticsOrchestrationEvent(Func<TriggerStatisticsOrchestrationEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task PublishOnDemandDiscoveryEvent(OnDemandDiscoveryEvent onDemandDiscoveryEvent, CancellationToken cancellationToken = default);

    Task PublishOnDemandFilteredDiscoveryEvent(OnDemandFilteredDiscoveryEvent onDemandFilteredDiscoveryEvent, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reprocess requests are the only on-demand message that is received rather than sent, and
    /// their callback must return a response.
    /// </summary>
    Task SubscribeToOnDemandReprocessEvent(Func<OnDemandReprocessEvent, CancellationToken, Task<OnDemandReprocessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToStorageUpdatedEvent(Func<StorageUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToAccountUpdatedEvent(Func<AccountUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Scan pool and scan instance lookups are sent out and awaited for their typed responses.
    /// </summary>
    Task<GetSingleScanPoolRpcResponse> PublishGetSingleScanPoolEvent(GetSingleScanPoolEvent message, CancellationToken cancellationToken = default);

    Task<GetSingleScanInstanceRpcResponse> PublishGetSingleScanInstanceEvent(GetSingleScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<GetMultipleScanPoolsRpcResponse> PublishGetMultipleScanPoolsEvent(GetMultipleScanPoolsEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Validation requests for a scan instance or a scan pool are received here, and each handler
    /// returns a validation response.
    /// </summary>
    Task SubscribeToWorkflowValidationScanInstanceEvent(Func<WorkflowValidationScanInstanceEvent, CancellationToken, Task<WorkflowValidationScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToWorkflowValidationScanPoolEvent(Func<WorkflowValidationScanPoolEvent, CancellationToken, Task<WorkflowValidationScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// The scan instance and scan pool add, update, delete and import publishes each await a
    /// response type specific to that operation.
    /// </summary>
    Task<AddScanInstanceRpcResponse> PublishAddScanInstanceEvent(AddScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<UpdateScanInstanceRpcResponse> PublishUpdateScanInstanceEvent(UpdateScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<DeleteScanInstanceRpcResponse> PublishDeleteScanInstanceEvent(DeleteScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<ImportScanInstanceRpcResponse> PublishImportScanInstanceEvent(ImportScanInstanceEvent message, CancellationToken cancellationToken = default);

    Task<AddScanPoolRpcResponse> PublishAddScanPoolEvent(AddScanPoolEvent message, CancellationToken cancellationToken = default);

    Task<UpdateScanPoolRpcResponse> PublishUpdateScanPoolEvent(UpdateScanPoolEvent message, CancellationToken cancellationToken = default);

    Task<DeleteScanPoolRpcResponse> PublishDeleteScanPoolEvent(DeleteScanPoolEvent message, CancellationToken cancellationToken = default);

    Task<ImportScanPoolRpcResponse> PublishImportScanPoolEvent(ImportScanPoolEvent message, CancellationToken cancellationToken = default);

    Task<RemoveScansFromSchedulerRpcResponse> PublishRemoveScansFromSchedulerEvent(RemoveScansFromSchedulerEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike removal from the scheduler above, adding a scheduled job returns no response.
    /// </summary>
    Task PublishAddScheduledJobEvent(AddScheduledJobEvent message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generic publish for any message type deriving from EventBusInternalMessage, for messages
    /// without a dedicated method; it returns no response.
    /// </summary>
    Task Publish<T>(T message, CancellationToken cancellationToken = default) where T : EventBusInternalMessage;

    /// <summary>
    /// The three cleanup-job subscriptions all receive ExecuteScheduledJobEvent, so the event type
    /// alone does not separate them; the subscription method chosen does. The callback shape
    /// matches IScheduledJobHandler.Handle, so such a handler's method fits here.
    /// </summary>
    Task SubscribeToExecuteScanCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);

    Task SubscribeToExecuteObjectIdentityCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);
    Task SubscribeToExecuteFilePartitionCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default);

    /// <summary>
    /// Heartbeats are published without awaiting a reply.
    /// </summary>
    Task PublishExecutorHeartbeatEvent(ExecutorHeartbeatEvent message, CancellationToken cancellationToken = default);
}
