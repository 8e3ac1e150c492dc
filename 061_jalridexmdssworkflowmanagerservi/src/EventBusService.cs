/*
 * Exposes this service's messaging operations over an event bus supplied through the base class.
 * Nearly every method follows the same steps: stop early if the token is already cancelled, get
 * the options for a name, then make one call. That call is Subscribe or SubscribeRpc to register a
 * caller's callback, Publish for one-way messages, or PublishRpc to await a typed reply. Names
 * come from nameof, from string literals or from WorkflowManagerEvents constants, and one publish
 * picks its name at run time. The class keeps no state beyond the inherited EventBus, and only the
 * generic Publish<T> catches exceptions, so failures elsewhere reach the caller.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using static jalridex.mdss.workflowmanager.service.WorkflowManagerEvents;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic.
/// Tested indirectly via integration.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
internal sealed class EventBusService : EventBusServiceBase, IEventBusService, IAsyncDisposable
{
    /// <summary>
    /// The factory goes straight to the base constructor, which supplies the EventBus property and
    /// the GetOptions helpers that every method here relies on.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory)
    {
    }

    /// <summary>
    /// Registers a request/reply handler: the callback's result type becomes the second generic
    /// argument to SubscribeRpc. The await finishes when the registration call finishes, not when
    /// any message is handled.
    /// </summary>
    public async Task SubscribeToAddWorkflowEvent(Func<AddWorkflowEvent, CancellationToken, Task<AddWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Checking first means a cancelled token yields OperationCanceledException before any
        // options are built or the bus is touched; because the method is async, that exception
        // arrives through the returned task.
        cancellationToken.ThrowIfCancellationRequested();
        // nameof is resolved at compile time to "AddWorkflowEvent", so renaming the event type
        // also changes the name passed to GetOptions.
        var options = GetOptions(nameof(AddWorkflowEvent));
        await EventBus.SubscribeRpc<AddWorkflowEvent, AddWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Same request/reply registration as the add handler, keyed by the update event's type name
    /// and answered with an UpdateWorkflowRpcResponse.
    /// </summary>
    public async Task SubscribeToUpdateWorkflowEvent(Func<UpdateWorkflowEvent, CancellationToken, Task<UpdateWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateWorkflowEvent));
        await EventBus.SubscribeRpc<UpdateWorkflowEvent, UpdateWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Delete is a request/reply registration as well, so the callback must produce a
    /// DeleteWorkflowRpcResponse for each message.
    /// </summary>
    public async Task SubscribeToDeleteWorkflowEvent(Func<DeleteWorkflowEvent, CancellationToken, Task<DeleteWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteWorkflowEvent));
        await EventBus.SubscribeRpc<DeleteWorkflowEvent, DeleteWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Fetches of a single workflow are registered the same way; the callback's returned response
    /// becomes the reply.
    /// </summary>
    public async Task SubscribeToGetSingleWorkflowEvent(Func<GetSingleWorkflowEvent, CancellationToken, Task<GetSingleWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetSingleWorkflowEvent));
        await EventBus.SubscribeRpc<GetSingleWorkflowEvent, GetSingleWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Keyed by nameof(SetDefaultWorkflowEvent); renaming that type renames the options key with
    /// it.
    /// </summary>
    public async Task SubscribeToSetDefaultWorkflowEvent(Func<SetDefaultWorkflowEvent, CancellationToken, Task<SetDefaultWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(SetDefaultWorkflowEvent));
        await EventBus.SubscribeRpc<SetDefaultWorkflowEvent, SetDefaultWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetMultipleWorkflowEvent(Func<GetMultipleWorkflowsEvent, CancellationToken, Task<GetMultipleWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The literal here is "GetMultipleWorkflowEvent", while the message type is
        // GetMultipleWorkflowsEvent, so the key is not derived from the type and stays fixed if
        // the type is renamed.
        var options = GetOptions("GetMultipleWorkflowEvent");
        await EventBus.SubscribeRpc<GetMultipleWorkflowsEvent, GetMultipleWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Import requests are registered as request/reply, with the callback returning an
    /// ImportWorkflowRpcResponse.
    /// </summary>
    public async Task SubscribeToImportWorkflowEvent(Func<ImportWorkflowEvent, CancellationToken, Task<ImportWorkflowRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ImportWorkflowEvent));
        await EventBus.SubscribeRpc<ImportWorkflowEvent, ImportWorkflowRpcResponse>(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetScanWorkflowSnapshotsFromScan(Func<GetScanWorkflowSnapshotsFromScanEvent, CancellationToken, Task<GetScanWorkflowSnapshotsFromScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Unlike the by-id lookup below, this snapshot subscription takes its key from nameof of
        // the event type.
        var options = GetOptions(nameof(GetScanWorkflowSnapshotsFromScanEvent));
        await EventBus.SubscribeRpc<GetScanWorkflowSnapshotsFromScanEvent, GetScanWorkflowSnapshotsFromScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetScanWorkflowSnapshotById(Func<GetScanWorkflowSnapshotByIdEvent, CancellationToken, Task<GetScanWorkflowSnapshotByIdRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key "GetScanWorkflowSnapshotEvent" omits the "ById" in the type name
        // GetScanWorkflowSnapshotByIdEvent; changing either leaves the other as it is.
        var options = GetOptions("GetScanWorkflowSnapshotEvent");
        await EventBus.SubscribeRpc<GetScanWorkflowSnapshotByIdEvent, GetScanWorkflowSnapshotByIdRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// This uses plain Subscribe, not SubscribeRpc: the callback returns a bare Task, so no reply
    /// is produced, and the message type is inferred from the callback.
    /// </summary>
    public async Task SubscribeToUpdateWorkflowSnapShotsRemediationsStatisticsEvent(Func<UpdateWorkflowSnapShotsRemediationsStatisticsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateWorkflowSnapShotsRemediationsStatisticsEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishGenerateWorkflowSnapShotsRemediationsStatisticsEvent(GenerateWorkflowSnapShotsRemediationsStatisticsEvent message, CancellationToken cancellationToken = default)
    {
        // No early cancellation check here; a cancelled token is only seen by EventBus.Publish,
        // which receives it.
        var options = GetOptions(nameof(GenerateWorkflowSnapShotsRemediationsStatisticsEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Scan creation is request/reply; the callback's CreateRtpScanRpcResponse is what the
    /// requester gets back.
    /// </summary>
    public async Task SubscribeToCreateRtpScanEvent(Func<CreateRtpScanEvent, CancellationToken, Task<CreateRtpScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(CreateRtpScanEvent));
        await EventBus.SubscribeRpc<CreateRtpScanEvent, CreateRtpScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Configuration requests follow the same request/reply shape as creation, keyed by
    /// nameof(ConfigureRtpScanEvent).
    /// </summary>
    public async Task SubscribeToConfigureRtpScanEvent(Func<ConfigureRtpScanEvent, CancellationToken, Task<ConfigureRtpScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ConfigureRtpScanEvent));
        await EventBus.SubscribeRpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The response type is annotated nullable in both the callback and the SubscribeRpc type
    /// argument, so the callback may return null as its reply.
    /// </summary>
    public async Task SubscribeToGetScanEvent(Func<GetScanEvent, CancellationToken, Task<GetScanEventRpcResponse?>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetScanEvent));
        await EventBus.SubscribeRpc<GetScanEvent, GetScanEventRpcResponse?>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Scan updates are request/reply, answered with an UpdateScanRpcResponse.
    /// </summary>
    public async Task SubscribeToUpdateScanEvent(Func<UpdateScanEvent, CancellationToken, Task<UpdateScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateScanEvent));
        await EventBus.SubscribeRpc<UpdateScanEvent, UpdateScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Scan deletion is a one-way subscription: the callback returns only Task, so whoever sends
    /// DeleteScanEvent gets no reply through this registration.
    /// </summary>
    public async Task SubscribeToDeleteScanEvent(Func<DeleteScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteScanEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// One-way like DeleteScanEvent, but under its own nameof key, so the two deletions register
    /// separately.
    /// </summary>
    public async Task SubscribeToDeleteRtpScanEvent(Func<DeleteRtpScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteRtpScanEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Starting a scan is request/reply, while stopping it below is one-way; the callback types
    /// enforce that difference.
    /// </summary>
    public async Task SubscribeToStartScanEvent(Func<StartScanEvent, CancellationToken, Task<StartScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(StartScanEvent));
        await EventBus.SubscribeRpc<StartScanEvent, StartScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// One-way subscription for stop requests; compare PublishStopScanEvent, which sends a
    /// ScanStoppedEvent under a different key.
    /// </summary>
    public async Task SubscribeToStopScanEvent(Func<StopScanEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(StopScanEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Completion messages are consumed one-way; the fan-out variant is published separately by
    /// PublishScanCompletedFanoutEvent.
    /// </summary>
    public async Task SubscribeToScanCompletedEvent(Func<ScanCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ScanCompletedEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Refreshing one workflow's technologies is request/reply, while the all-workflows refresh
    /// below is one-way.
    /// </summary>
    public async Task SubscribeToRefreshWorkflowSupportedTechnologiesEvent(Func<RefreshWorkflowSupportedTechnologiesEvent, CancellationToken, Task<RefreshWorkflowSupportedTechnologiesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(RefreshWorkflowSupportedTechnologiesEvent));
        await EventBus.SubscribeRpc<RefreshWorkflowSupportedTechnologiesEvent, RefreshWorkflowSupportedTechnologiesRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// No response type: the callback for the bulk refresh only signals completion through its
    /// Task.
    /// </summary>
    public async Task SubscribeToRefreshAllWorkflowsSupportedTechnologiesEvent(Func<RefreshAllWorkflowsSupportedTechnologiesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(RefreshAllWorkflowsSupportedTechnologiesEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Scan instance updates are consumed one-way under nameof(ScanInstanceUpdatedEvent).
    /// </summary>
    public async Task SubscribeToScanInstanceUpdatedEvent(Func<ScanInstanceUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ScanInstanceUpdatedEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Creating a scheduled scan is request/reply, returning a CreateScheduledScanRpcResponse.
    /// </summary>
    public async Task SubscribeToCreateScheduledScanEvent(Func<CreateScheduledScanEvent, CancellationToken, Task<CreateScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(CreateScheduledScanEvent));
        await EventBus.SubscribeRpc<CreateScheduledScanEvent, CreateScheduledScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToScheduledScanDbQueryEvent(Func<ScheduledScanDbQueryEvent, CancellationToken, Task<GetScheduledScanQueryEventRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key comes from the constant WorkflowManagerEvents.GetScheduledScanQueryDb rather
        // than the ScheduledScanDbQueryEvent type name, so the type can be renamed without
        // changing the key.
        var options = GetOptions(WorkflowManagerEvents.GetScheduledScanQueryDb);
        await EventBus.SubscribeRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The four remediation subscriptions share one shape: request/reply, nameof key, and a
    /// response type without the "Rpc" infix used elsewhere.
    /// </summary>
    public async Task SubscribeToAddRemediationEvent(Func<AddRemediationEvent, CancellationToken, Task<AddRemediationResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(AddRemediationEvent));
        await EventBus.SubscribeRpc<AddRemediationEvent, AddRemediationResponse>(options, callbackFunction,
            cancellationToken);
    }

    /// <summary>
    /// Update follows the add registration; only the event and response types differ.
    /// </summary>
    public async Task SubscribeToUpdateRemediationEvent(Func<UpdateRemediationEvent, CancellationToken, Task<UpdateRemediationResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateRemediationEvent));
        await EventBus.SubscribeRpc<UpdateRemediationEvent, UpdateRemediationResponse>(options, callbackFunction,
            cancellationToken);
    }

    /// <summary>
    /// Deletion of a remediation still expects a reply, unlike the one-way scan deletions above.
    /// </summary>
    public async Task SubscribeToDeleteRemediationEvent(Func<DeleteRemediationEvent, CancellationToken, Task<DeleteRemediationResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteRemediationEvent));
        await EventBus.SubscribeRpc<DeleteRemediationEvent, DeleteRemediationResponse>(options, callbackFunction,
            cancellationToken);
    }

    /// <summary>
    /// Queries for remediations return a GetRemediationsResponse from the callback as the reply.
    /// </summary>
    public async Task SubscribeToGetRemediationsEvent(Func<GetRemediationsEvent, CancellationToken, Task<GetRemediationsResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetRemediationsEvent));
        await EventBus.SubscribeRpc<GetRemediationsEvent, GetRemediationsResponse>(options, callbackFunction,
            cancellationToken);
    }

    /// <summary>
    /// Scheduled scan updates are request/reply, keyed by nameof of the event type.
    /// </summary>
    public async Task SubscribeToUpdateScheduledScanEvent(Func<UpdateScheduledScanEvent, CancellationToken, Task<UpdateScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateScheduledScanEvent));
        await EventBus.SubscribeRpc<UpdateScheduledScanEvent, UpdateScheduledScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteScheduledScanEvent(Func<DeleteScheduledScanEvent, CancellationToken, Task<DeleteScheduledScanRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This literal spells the same text nameof(DeleteScheduledScanEvent) would give, but as a
        // literal it will not follow a rename of the type.
        var options = GetOptions("DeleteScheduledScanEvent");
        await EventBus.SubscribeRpc<DeleteScheduledScanEvent, DeleteScheduledScanRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Publishes a discovery request whose key depends on the message contents, not only on its
    /// type.
    /// </summary>
    public async Task PublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null, empty or whitespace-only ScanPartition selects nameof(StartDiscoveryEvent); any
        // other value selects WorkflowManagerEvents.FolderDiscovery. For example "  " goes to
        // StartDiscoveryEvent, while any non-blank partition goes to FolderDiscovery. A null
        // DiscoveryInformation throws NullReferenceException here.
        var eventName = string.IsNullOrWhiteSpace(message.DiscoveryInformation.ScanPartition) ? nameof(StartDiscoveryEvent) : WorkflowManagerEvents.FolderDiscovery;
        var options = GetOptions(eventName);
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// PublishRpc awaits the reply and returns it to the caller; any exception from the bus
    /// propagates, since nothing here catches it.
    /// </summary>
    public async Task<DeleteEmptyFoldersRpcResponse> PublishDeleteEmptyFolderEvent(DeleteEmptyFoldersEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteEmptyFoldersEvent));
        return await EventBus.PublishRpc<DeleteEmptyFoldersEvent, DeleteEmptyFoldersRpcResponse>(message, options, cancellationToken);
    }

    public async Task PublishStopScanEvent(ScanStoppedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The message type is ScanStoppedEvent but the key is the constant
        // WorkflowManagerEvents.RequestStopScan, not a name derived from the type.
        var options = GetOptions(WorkflowManagerEvents.RequestStopScan);
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// The reply type is the general RpcResponse, not an event-specific response type as elsewhere.
    /// </summary>
    public async Task<RpcResponse> PublishTestScanInstanceEvent(TestScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(TestScanInstanceEvent));
        return await EventBus.PublishRpc<TestScanInstanceEvent, RpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Query requests are RPC publishes; the caller receives the StorageDbQueryRpcResponse returned
    /// by PublishRpc.
    /// </summary>
    public async Task<StorageDbQueryRpcResponse> PublishStorageDbQueryEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(StorageDbQueryEvent));
        return await EventBus.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Same RPC query shape as the storage query, for account data.
    /// </summary>
    public async Task<AccountDbQueryRpcResponse> PublishAccountDbQueryEvent(AccountDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(AccountDbQueryEvent));
        return await EventBus.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// One-way publish: the await completes when EventBus.Publish completes and nothing is
    /// returned.
    /// </summary>
    public async Task PublishGenerateScanStatisticsEvent(GenerateScanStatisticsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GenerateScanStatisticsEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// One-way publish of a generated report notification under nameof(ReportGeneratedEvent).
    /// </summary>
    public async Task PublishReportGeneratedEvent(ReportGeneratedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ReportGeneratedEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// RPC publish whose GraphSubscriptionRpcResponse reply is returned as is.
    /// </summary>
    public async Task<GraphSubscriptionRpcResponse> PublishGraphSubscriptionEvent(GraphSubscriptionEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GraphSubscriptionEvent));
        return await EventBus.PublishRpc<GraphSubscriptionEvent, GraphSubscriptionRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// One-way publish under nameof(ScanCompletedFanoutEvent), a key separate from the
    /// ScanCompletedEvent subscription above.
    /// </summary>
    public async Task PublishScanCompletedFanoutEvent(ScanCompletedFanoutEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ScanCompletedFanoutEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Validation goes through PublishRpc, so the caller waits for a
    /// ValidateStoragePartitionRpcResponse.
    /// </summary>
    public async Task<ValidateStoragePartitionRpcResponse> PublishValidateStoragePartitionEvent(ValidateStoragePartitionEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ValidateStoragePartitionEvent));
        return await EventBus.PublishRpc<ValidateStoragePartitionEvent, ValidateStoragePartitionRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// This is the only subscription whose options come from
    /// GetReconfigureTelemetryFanoutEventOptions with a service-specific name instead of
    /// GetOptions.
    /// </summary>
    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // There is no early cancellation check; the token only reaches EventBus.Subscribe.
        var options = GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_workflowmanager");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    #region Encryption Key Rotation — Fan-out queue subscriptions (IMP-1)

    /// <summary>
    /// The keys in this group are literals that leave out the "Scan" found in the type names, e.g.
    /// ReEncryptAccountScanWorkflowSnapshotsEvent uses "ReEncryptAccountWorkflowSnapshotsEvent", so
    /// they do not follow type renames.
    /// </summary>
    public async Task SubscribeToReEncryptAccountWorkflowSnapshotsEvent(Func<ReEncryptAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("ReEncryptAccountWorkflowSnapshotsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Same one-way pattern as the re-encrypt subscription, with the literal key
    /// "PromoteAccountWorkflowSnapshotsEvent".
    /// </summary>
    public async Task SubscribeToPromoteAccountWorkflowSnapshotsEvent(Func<PromoteAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("PromoteAccountWorkflowSnapshotsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Rollback uses the literal "RollbackAccountWorkflowSnapshotsEvent", matching the re-encrypt
    /// and promote keys in dropping "Scan".
    /// </summary>
    public async Task SubscribeToRollbackAccountWorkflowSnapshotsEvent(Func<RollbackAccountScanWorkflowSnapshotsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("RollbackAccountWorkflowSnapshotsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The remediation subscriptions in this group use nameof because their keys match their type
    /// names exactly.
    /// </summary>
    public async Task SubscribeToReEncryptAccountRemediationsEvent(Func<ReEncryptAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ReEncryptAccountRemediationsEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// One-way promotion subscription keyed by nameof(PromoteAccountRemediationsEvent).
    /// </summary>
    public async Task SubscribeToPromoteAccountRemediationsEvent(Func<PromoteAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(PromoteAccountRemediationsEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// One-way rollback subscription keyed by nameof(RollbackAccountRemediationsEvent).
    /// </summary>
    public async Task SubscribeToRollbackAccountRemediationsEvent(Func<RollbackAccountRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(RollbackAccountRemediationsEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    #endregion

    #region Encryption Key Rotation — Fan-out queue subscriptions (IMP-2)

    /// <summary>
    /// As with the account snapshots, these literals omit "Scan" from the type names, e.g.
    /// ReEncryptScanWorkflowSnapshotRemediationsEvent uses
    /// "ReEncryptWorkflowSnapshotRemediationsEvent".
    /// </summary>
    public async Task SubscribeToReEncryptWorkflowSnapshotRemediationsEvent(Func<ReEncryptScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("ReEncryptWorkflowSnapshotRemediationsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Literal key "PromoteWorkflowSnapshotRemediationsEvent" for the promote step.
    /// </summary>
    public async Task SubscribeToPromoteWorkflowSnapshotRemediationsEvent(Func<PromoteScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("PromoteWorkflowSnapshotRemediationsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Literal key "RollbackWorkflowSnapshotRemediationsEvent" for the rollback step.
    /// </summary>
    public async Task SubscribeToRollbackWorkflowSnapshotRemediationsEvent(Func<RollbackScanWorkflowSnapshotRemediationsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions("RollbackWorkflowSnapshotRemediationsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    #endregion

    public async Task PublishDataReEncryptionAcknowledgedEvent(DataReEncryptionAcknowledgedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // B14: Route to the DataReEncryptionManager's dedicated acknowledgement queue,
        // not the fan-out queue (which every service consumes independently).
        var options = GetDirectEventBusOptions(
            "data_re_encryption_acknowledged_queue",
            "encryption_acknowledged",
            "data_re_encryption_acknowledged");
        // Options here come from GetDirectEventBusOptions with three explicit strings, not from a
        // name lookup; any publish failure propagates to the caller.
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// The caller supplies no message: the request object is built here, so this RPC needs only a
    /// cancellation token.
    /// </summary>
    public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(WorkflowManagerEvents.GetTelemetryConfig);
        // TenantId is set to string.Empty on the request, and the reply from PublishRpc is
        // returned unchanged.
        return await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
            new GetTelemetryConfigRpcEvent { TenantId = string.Empty }, options, cancellationToken);
    }

    #region Statistics Acknowledgement

    /// <summary>
    /// Subscribes to StatisticsAcknowledgementEvent.
    /// </summary>
    public async Task SubscribeToStatisticsAcknowledgementEvent(
        Func<StatisticsAcknowledgementEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key is nameof(StatisticsAcknowledgementEvent), so it follows any rename of that
        // type.
        var options = GetOptions(nameof(StatisticsAcknowledgementEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// This service both publishes and subscribes to TriggerStatisticsOrchestrationEvent, and both
    /// sides ask GetOptions for the same nameof key; changing one side alone would make them
    /// request different options.
    /// </summary>
    public async Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(TriggerStatisticsOrchestrationEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// The consuming side of the orchestration trigger published just above, registered one-way.
    /// </summary>
    public async Task SubscribeToTriggerStatisticsOrchestrationEvent(
        Func<TriggerStatisticsOrchestrationEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(TriggerStatisticsOrchestrationEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    #endregion

    #region On-Demand Discovery & Reprocess Methods

    public async Task PublishOnDemandDiscoveryEvent(OnDemandDiscoveryEvent onDemandDiscoveryEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The literal "OnDemandDiscovery" lacks the "Event" suffix of the type name, so this key
        // is not tied to OnDemandDiscoveryEvent.
        var options = GetOptions("OnDemandDiscovery");
        await EventBus.Publish(onDemandDiscoveryEvent, options, cancellationToken);
    }

    /// <summary>
    /// Not async: the Publish task is returned directly, so a cancelled token or a failure in
    /// GetOptions throws to the caller at call time instead of faulting the returned task.
    /// </summary>
    public Task PublishOnDemandFilteredDiscoveryEvent(OnDemandFilteredDiscoveryEvent onDemandFilteredDiscoveryEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Literal key "OnDemandFilteredDiscovery", again without the "Event" suffix.
        var options = GetOptions("OnDemandFilteredDiscovery");
        return EventBus.Publish(onDemandFilteredDiscoveryEvent, options, cancellationToken);
    }

    /// <summary>
    /// Also returns the SubscribeRpc task directly, so errors before that call surface
    /// synchronously rather than through the task.
    /// </summary>
    public Task SubscribeToOnDemandReprocessEvent(Func<OnDemandReprocessEvent, CancellationToken, Task<OnDemandReprocessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(OnDemandReprocessEvent));
        return EventBus.SubscribeRpc<OnDemandReprocessEvent, OnDemandReprocessRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// C11: Subscribes to StorageUpdatedEvent to invalidate cached storage reads when a storage is modified.
    /// </summary>
    public async Task SubscribeToStorageUpdatedEvent(Func<StorageUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Keyed by nameof(StorageUpdatedEvent); the callback returns no reply.
        var options = GetOptions(nameof(StorageUpdatedEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// C12: Subscribes to AccountUpdatedEvent to invalidate cached account reads when an account is modified.
    /// </summary>
    public async Task SubscribeToAccountUpdatedEvent(Func<AccountUpdatedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Keyed by nameof(AccountUpdatedEvent), one-way like the storage update subscription.
        var options = GetOptions(nameof(AccountUpdatedEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }
    #endregion



    #region Checking Scan Technology Support

    /// <summary>
    /// RPC lookups used for technology-support checks; each returns the typed reply from PublishRpc
    /// or lets its exception propagate.
    /// </summary>
    public async Task<GetSingleScanPoolRpcResponse> PublishGetSingleScanPoolEvent(GetSingleScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetSingleScanPoolEvent));
        return await EventBus.PublishRpc<GetSingleScanPoolEvent, GetSingleScanPoolRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Same RPC lookup shape as the scan pool query, for a single scan instance.
    /// </summary>
    public async Task<GetSingleScanInstanceRpcResponse> PublishGetSingleScanInstanceEvent(GetSingleScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetSingleScanInstanceEvent));
        return await EventBus.PublishRpc<GetSingleScanInstanceEvent, GetSingleScanInstanceRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Multiple scan pools are fetched with one RPC, whose GetMultipleScanPoolsRpcResponse is
    /// returned.
    /// </summary>
    public async Task<GetMultipleScanPoolsRpcResponse> PublishGetMultipleScanPoolsEvent(GetMultipleScanPoolsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(GetMultipleScanPoolsEvent));
        return await EventBus.PublishRpc<GetMultipleScanPoolsEvent, GetMultipleScanPoolsRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Validation requests arrive as request/reply, and the callback's
    /// WorkflowValidationScanInstanceRpcResponse becomes the answer.
    /// </summary>
    public async Task SubscribeToWorkflowValidationScanInstanceEvent(
        Func<WorkflowValidationScanInstanceEvent, CancellationToken, Task<WorkflowValidationScanInstanceRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(WorkflowValidationScanInstanceEvent));
        await EventBus.SubscribeRpc<WorkflowValidationScanInstanceEvent, WorkflowValidationScanInstanceRpcResponse>(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// Same validation registration for scan pools, keyed by
    /// nameof(WorkflowValidationScanPoolEvent).
    /// </summary>
    public async Task SubscribeToWorkflowValidationScanPoolEvent(
        Func<WorkflowValidationScanPoolEvent, CancellationToken, Task<WorkflowValidationScanPoolRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(WorkflowValidationScanPoolEvent));
        await EventBus.SubscribeRpc<WorkflowValidationScanPoolEvent, WorkflowValidationScanPoolRpcResponse>(options, callbackFunction, cancellationToken);
    }

    #endregion

    #region RPC RABBIT MQ --> PUBLISH EVENTS
    /// <summary>
    /// The scan instance and scan pool operations below all use PublishRpc with nameof keys, so
    /// each call waits for its typed reply and propagates failures.
    /// </summary>
    public async Task<AddScanInstanceRpcResponse> PublishAddScanInstanceEvent(AddScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(AddScanInstanceEvent));
        return await EventBus.PublishRpc<AddScanInstanceEvent, AddScanInstanceRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Update requests return an UpdateScanInstanceRpcResponse from the reply.
    /// </summary>
    public async Task<UpdateScanInstanceRpcResponse> PublishUpdateScanInstanceEvent(UpdateScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateScanInstanceEvent));
        return await EventBus.PublishRpc<UpdateScanInstanceEvent, UpdateScanInstanceRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Deletion of a scan instance waits for its DeleteScanInstanceRpcResponse.
    /// </summary>
    public async Task<DeleteScanInstanceRpcResponse> PublishDeleteScanInstanceEvent(DeleteScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteScanInstanceEvent));
        return await EventBus.PublishRpc<DeleteScanInstanceEvent, DeleteScanInstanceRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Import of a scan instance is an RPC publish like add, update and delete.
    /// </summary>
    public async Task<ImportScanInstanceRpcResponse> PublishImportScanInstanceEvent(ImportScanInstanceEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ImportScanInstanceEvent));
        return await EventBus.PublishRpc<ImportScanInstanceEvent, ImportScanInstanceRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// The scan pool group mirrors the scan instance group one for one: add, update, delete and
    /// import.
    /// </summary>
    public async Task<AddScanPoolRpcResponse> PublishAddScanPoolEvent(AddScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(AddScanPoolEvent));
        return await EventBus.PublishRpc<AddScanPoolEvent, AddScanPoolRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Waits for the UpdateScanPoolRpcResponse reply.
    /// </summary>
    public async Task<UpdateScanPoolRpcResponse> PublishUpdateScanPoolEvent(UpdateScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(UpdateScanPoolEvent));
        return await EventBus.PublishRpc<UpdateScanPoolEvent, UpdateScanPoolRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Waits for the DeleteScanPoolRpcResponse reply.
    /// </summary>
    public async Task<DeleteScanPoolRpcResponse> PublishDeleteScanPoolEvent(DeleteScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(DeleteScanPoolEvent));
        return await EventBus.PublishRpc<DeleteScanPoolEvent, DeleteScanPoolRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Waits for the ImportScanPoolRpcResponse reply.
    /// </summary>
    public async Task<ImportScanPoolRpcResponse> PublishImportScanPoolEvent(ImportScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ImportScanPoolEvent));
        return await EventBus.PublishRpc<ImportScanPoolEvent, ImportScanPoolRpcResponse>(message, options, cancellationToken);
    }

    public async Task<RemoveScansFromSchedulerRpcResponse> PublishRemoveScansFromSchedulerEvent(RemoveScansFromSchedulerEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key "RemoveScheduleJobFromScheduler" differs from the type name
        // RemoveScansFromSchedulerEvent and is a literal, so it stays fixed if the type is
        // renamed.
        var options = GetOptions("RemoveScheduleJobFromScheduler");
        return await EventBus.PublishRpc<RemoveScansFromSchedulerEvent, RemoveScansFromSchedulerRpcResponse>(message, options, cancellationToken);
    }
    #endregion

    #region DataScheduler Publishing

    /// <summary>
    /// Uses the same key as the generic Publish&lt;T&gt; for AddScheduledJobEvent, but without its
    /// try/catch, so failures here reach the caller.
    /// </summary>
    public async Task PublishAddScheduledJobEvent(AddScheduledJobEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(AddScheduledJobEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Picks options from the runtime type of the message, then logs and swallows every failure
    /// except cancellation. A caller therefore cannot tell from the returned task whether the
    /// message was sent.
    /// </summary>
    public async Task Publish<T>(T message, CancellationToken cancellationToken = default)
        where T : EventBusInternalMessage
    {
        // This check sits outside the try block, so a token that is already cancelled throws to
        // the caller instead of being logged.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // An unmapped message type makes GetPublishOptions throw InvalidOperationException,
            // which the catch below logs, so the call still completes normally.
            var options = GetPublishOptions(message);
            await EventBus.Publish<T>(message, options, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The log entry records the static type argument name, typeof(T).Name, which can
            // differ from the runtime type used to pick the options.
            Serilog.Log.Error(ex, "Failed to publish {MessageType} event", typeof(T).Name);
        }
    }

    /// <summary>
    /// Static, so the unqualified GetOptions calls inside it must resolve to a static member.
    /// </summary>
    private static EventBusOptions GetPublishOptions(EventBusInternalMessage message)
    {
        // Type patterns match derived types too, and they are tested in order. A null message
        // falls to the discard arm, where message.GetType() throws NullReferenceException, which
        // Publish<T> then logs.
        return message switch
        {
            ScheduledJobCompletionEvent => GetOptions(nameof(ScheduledJobCompletionEvent)),
            AddScheduledJobEvent => GetOptions(nameof(AddScheduledJobEvent)),
            _ => throw new InvalidOperationException($"No event bus options registered for {message.GetType().Name}"),
        };
    }

    #endregion

    #region Cleanup Job Execution Subscriptions

    /// <summary>
    /// The three cleanup subscriptions share the ExecuteScheduledJobEvent message type and differ
    /// only in their WorkflowManagerEvents constant key, which is what separates their handlers.
    /// </summary>
    public async Task SubscribeToExecuteScanCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(WorkflowManagerEvents.ExecuteScanCleanupJob);
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    /// <summary>
    /// Same message type as the scan cleanup subscription; only the ExecuteObjectIdentityCleanupJob
    /// key sets it apart.
    /// </summary>
    public async Task SubscribeToExecuteObjectIdentityCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(WorkflowManagerEvents.ExecuteObjectIdentityCleanupJob);
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    /// <summary>
    /// Same message type again, keyed by ExecuteFilePartitionCleanupJob.
    /// </summary>
    public async Task SubscribeToExecuteFilePartitionCleanupJobEvent(Func<ExecuteScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(WorkflowManagerEvents.ExecuteFilePartitionCleanupJob);
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    #endregion

    #region Telemetry — Executor Heartbeat

    /// <summary>
    /// One-way publish of a heartbeat under nameof(ExecutorHeartbeatEvent); exceptions from the bus
    /// reach the caller.
    /// </summary>
    public async Task PublishExecutorHeartbeatEvent(ExecutorHeartbeatEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(nameof(ExecutorHeartbeatEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    #endregion
}
