/*
 * Wraps the event bus inherited through EventBusServiceBase with one typed method per message that
 * the job dispatcher publishes, requests by RPC or consumes. Each method runs in the same order:
 * check the cancellation token, look up EventBusOptions for a named event from
 * JobDispatcherEvents, DiscoveryEvents or Events, then call Publish, PublishRpc, Subscribe or
 * SubscribeRpc on the bus. The generic Publish and PublishRpc methods instead pick their options
 * from the message's runtime type name through GetOptions. GetOptions tries a chain of private
 * lookup helpers grouped by domain and throws when none of them knows the name.
 * PublishGetAllPaginatedScansRpcEvent is the only method that builds new messages, sending a fresh
 * scan query for each page that ScanPaginationHelper asks for. The class declares no fields of its
 * own.
 */
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;
using ReconfigureTelemetryEvent = jalridex.mdss.eventbus.ReconfigureTelemetryEvent;
using GetTelemetryConfigRpcEvent = jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent;
using GetTelemetryConfigRpcResponse = jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
public sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    /// <summary>
    /// EventBus, which the publish and subscribe methods below use, is not declared in this class.
    /// The factory is handed to the base constructor and nothing else happens here, so the bus
    /// these methods reach depends on how the base builds it from the factory.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory)
    : base(eventBusFactory)
    {
    }

    /// <summary>
    /// One-way publish: unlike the PublishRpc methods, nothing is returned to the caller.
    /// </summary>
    public async Task PublishDeleteScanEvent(DeleteScanEvent message, CancellationToken cancellationToken = default)
    {
        // Checking the token first means a caller that has already cancelled gets
        // OperationCanceledException before any options lookup or bus call. Because the method is
        // async, the exception is placed on the returned task rather than thrown at the call site.
        cancellationToken.ThrowIfCancellationRequested();
        // The key "DeleteScan" is a literal, not nameof(DeleteScanEvent), so renaming the event
        // type does not change it. GetScanEventOptions maps DeleteScanEvent to this same key, so
        // the typed method and Publish<T> resolve identical options.
        var options = JobDispatcherEvents.GetOptions("DeleteScan");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishDeleteRtpScanEvent(DeleteRtpScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // DeleteRtpScanEvent is mapped to this same "DeleteRtpScan" key in GetScanEventOptions, so
        // the typed method and the generic Publish agree.
        var options = JobDispatcherEvents.GetOptions("DeleteRtpScan");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The options come from DiscoveryEvents rather than JobDispatcherEvents. The key is the
        // type name through nameof, so it changes if the type is renamed.
        var options = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishRefreshAllWorkflowsSupportedTechnologiesEvent(RefreshAllWorkflowsSupportedTechnologiesEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // GetWorkflowEventOptions returns this same key for this type, so publishing it through
        // Publish<T> reaches the same options.
        var options = JobDispatcherEvents.GetOptions(nameof(RefreshAllWorkflowsSupportedTechnologiesEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// This method is also the per-page worker for PublishGetAllPaginatedScansRpcEvent, so its
    /// cancellation check runs before every page request.
    /// </summary>
    public async Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(GetScanEvent));
        return await EventBus.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(message, options, cancellationToken);
    }

    public async Task<GetScanEventRpcResponse> PublishGetAllPaginatedScansRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default)
    {
        // The delegate receives a start index and a page size from ScanPaginationHelper, which
        // controls the paging. This method adds no cancellation check of its own and relies on the
        // one in PublishGetScanRpcEvent for each page.
        return await ScanPaginationHelper.FetchAllPages(async (startIndex, pageSize) =>
        {
            // A new message is built for every page, with the caller's message used as a template.
            // Only Filter, QueryToCall and TenantId are carried over, so any other property set on
            // the original GetScanEvent is not sent. For example, a page requested with start
            // index 100 and page size 50 sends a filter with StartIndex 100 and Count 50.
            var paginatedMessage = new GetScanEvent
            {
                Filter = message.Filter.WithPagination(new() { StartIndex = startIndex, Count = pageSize }),
                QueryToCall = message.QueryToCall,
                TenantId = message.TenantId,
            };
            // Each page goes through the single-page RPC, so it uses the DiscoveryEvents options
            // for GetScanEvent and checks the token before sending.
            return await PublishGetScanRpcEvent(paginatedMessage, cancellationToken);
        }, cancellationToken);
    }

    public async Task<RpcResponse> PublishCleanupLogsRpcEvent(CleanupLogsRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // "CleanupLogs" is a literal key. The reply is typed as the base RpcResponse rather than
        // as a dedicated subtype.
        var options = JobDispatcherEvents.GetOptions("CleanupLogs");
        return await EventBus.PublishRpc<CleanupLogsRpcEvent, RpcResponse>(message, options, cancellationToken);
    }

    public async Task PublishComputeChartDataApiEvent(ComputeChartDataApiEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Chart and license events take their options from Events, a third options source beside
        // JobDispatcherEvents and DiscoveryEvents.
        var options = Events.GetOptions(nameof(ComputeChartDataApiEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishLicenseDataApiEvent(LicenseDataApiEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = Events.GetOptions(nameof(LicenseDataApiEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task<DeleteEmptyFoldersRpcResponse> PublishDeleteEmptyFoldersEvent(DeleteEmptyFoldersEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(DeleteEmptyFoldersEvent));
        return await EventBus.PublishRpc<DeleteEmptyFoldersEvent, DeleteEmptyFoldersRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Unlike its neighbours, this method is not async and returns the bus task directly. A
    /// cancelled token therefore throws OperationCanceledException synchronously from the call
    /// itself rather than through the returned task, and any exception from the options lookup also
    /// surfaces at the call site.
    /// </summary>
    public Task<UpdateScanRpcResponse> PublishUpdateScanRpcEvent(UpdateScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(UpdateScanEvent));
        return EventBus.PublishRpc<UpdateScanEvent, UpdateScanRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Registers the callback as a one-way consumer. The handler returns a plain Task, so nothing
    /// is sent back to the publisher.
    /// </summary>
    public async Task SubscribeToScheduleJobEvent(Func<ScheduleJobToSchedulerEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions("ScheduleJobToScheduler");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// SubscribeRpc takes a callback that produces a RemoveScansFromSchedulerRpcResponse, and that
    /// result serves as the reply. The options key "RemoveScheduleJobFromScheduler" differs from
    /// the event type name and is written as a literal.
    /// </summary>
    public async Task SubscribeToRemoveScansFromSchedulerEvent(Func<RemoveScansFromSchedulerEvent, CancellationToken, Task<RemoveScansFromSchedulerRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions("RemoveScheduleJobFromScheduler");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToLicenseValidationEvent(Func<LicenseValidationEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions("LicenseValidation");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <summary>
    /// The options are found from the runtime type of message, not from T, so a message passed
    /// through a base-typed variable is still routed by its concrete type name. A type that no
    /// helper maps makes GetOptions throw ArgumentOutOfRangeException after the cancellation check
    /// and before anything is sent.
    /// </summary>
    public async Task<TResponse> PublishRpc<T, TResponse>(T message, CancellationToken cancellationToken = default) where T : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(message);
        return await EventBus.PublishRpc<T, TResponse>(message, options, cancellationToken);
    }

    public async Task PublishDiscoveryCompletedEvent(DiscoveryCompletedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions("DiscoveryCompleted");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishScanCompletedEvent(ScanCompletedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(ScanCompletedEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishScanReadyForExternalProcessingEvent(ScanReadyForExternalProcessingEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(ScanReadyForExternalProcessingEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToGenerateScanStatisticsEvent(Func<GenerateScanStatisticsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(GenerateScanStatisticsEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGenerateWorkflowRemediationsStatisticsEvent(Func<GenerateWorkflowSnapshotsRemediationsStatisticsEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The literal key spells "SnapShots" with a capital S, while the event type name uses
        // "Snapshots", so nameof of the type could not stand in for it.
        var options = JobDispatcherEvents.GetOptions("GenerateWorkflowSnapShotsRemediationsStatisticsEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGraphSubscriptionEvent(Func<GraphSubscriptionEvent, CancellationToken, Task<GraphSubscriptionRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(GraphSubscriptionEvent));
        // A reply-returning subscription: the GraphSubscriptionRpcResponse the callback produces
        // is what SubscribeRpc works with as the answer.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task PublishStartAccountAutodiscoveryEvent(StartAccountAutodiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(StartAccountAutodiscoveryEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishUpdateWorkflowSnapShotsRemediationsStatisticsEvent(UpdateWorkflowSnapShotsRemediationsStatisticsEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(UpdateWorkflowSnapShotsRemediationsStatisticsEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task<GetScheduledScanQueryEventRpcResponse> PublishGetScheduledScanQueryDbRpcEvent(ScheduledScanDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // GetScheduledScanEventOptions maps ScheduledScanDbQueryEvent to this same
        // "GetScheduledScanQueryDbEvent" key. This typed call and PublishRpc<T, TResponse> on the
        // same message therefore resolve identical options.
        var options = JobDispatcherEvents.GetOptions("GetScheduledScanQueryDbEvent");
        return await EventBus.PublishRpc<ScheduledScanDbQueryEvent, GetScheduledScanQueryEventRpcResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// Generic one-way publish routed by GetOptions. For example, an AddWorkflowEvent matches no
    /// name in GetScanEventOptions, GetScanPoolEventOptions or GetScanInstanceEventOptions.
    /// GetWorkflowEventOptions then resolves it to
    /// JobDispatcherEvents.GetOptions("AddWorkflowEvent").
    /// </summary>
    public async Task Publish<T>(T message, CancellationToken cancellationToken = default) where T : EventBusInternalMessage
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(message);
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Here the token parameter has no default, unlike most subscribe methods, so callers must pass
    /// one explicitly; the same holds for the next two subscriptions.
    /// </summary>
    public async Task SubscribeToBeginReEncryptionEvent(Func<BeginReEncryptionEvent, CancellationToken, Task> handler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // BeginReEncryptionEvent is also listed in GetDataReEncryptionEventOptions under this same
        // key, so publishing it through Publish<T> resolves the options this subscription uses.
        var options = JobDispatcherEvents.GetOptions(nameof(BeginReEncryptionEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    public async Task SubscribeToDataReEncryptionAcknowledgedEvent(Func<DataReEncryptionAcknowledgedEvent, CancellationToken, Task> handler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(DataReEncryptionAcknowledgedEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    /// <summary>
    /// StartAutodiscoveryJobOnDemandEvent is likewise mapped in GetDataReEncryptionEventOptions to
    /// the key used here, so Publish&lt;T&gt; and this subscription share options.
    /// </summary>
    public async Task SubscribeToStartAutodiscoveryJobOnDemandEvent(Func<StartAutodiscoveryJobOnDemandEvent, CancellationToken, Task> handler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(StartAutodiscoveryJobOnDemandEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // The options come from a fanout-specific helper, given a name specific to this service
        // rather than an event type name.
        var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_jobdispatcher");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetTelemetryConfigEvent(Func<GetTelemetryConfigRpcEvent, CancellationToken, Task<GetTelemetryConfigRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The options are built inline from literal strings and a QueueOptions of four false flags
        // and a null, not taken from an options table. Changing this subscription therefore
        // affects no shared mapping.
        var options = new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null), null);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task<GetDeploymentIdRpcResponse> PublishGetDeploymentIdRpcEvent(GetDeploymentIdEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(GetDeploymentIdEvent));
        return await EventBus.PublishRpc<GetDeploymentIdEvent, GetDeploymentIdRpcResponse>(message, options, cancellationToken);
    }

    public async Task PublishStatisticsAcknowledgementEvent(StatisticsAcknowledgementEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(StatisticsAcknowledgementEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Passes the request straight to the bus with no cancellation token and no options lookup. The
    /// queue name is used as given, and the count is whatever the bus reports for that priority.
    /// </summary>
    public async Task<int> GetNumberOfMessagesInQueue(string queueName, MessagePriority priority)
    {
        return await EventBus.GetNumberOfMessagesInQueue(queueName, priority);
    }

    /// <summary>
    /// Tries each domain helper in turn and returns the first options that are not null. Matching
    /// uses Type.Name, the simple name without namespace, compared with nameof of each event class;
    /// a subclass of a mapped event has its own name and is not matched. No type name shown appears
    /// in more than one helper, so the order only affects how many switches run before a match.
    /// </summary>
    private static EventBusOptions GetOptions(EventBusInternalMessage message)
    {
        // When every helper returns null, the throw expression raises ArgumentOutOfRangeException.
        // It names the message parameter and carries the type name as its actual value, so the
        // caller sees which event had no mapping.
        return GetScanEventOptions(message) ??
               GetScanPoolEventOptions(message) ??
               GetScanInstanceEventOptions(message) ??
               GetWorkflowEventOptions(message) ??
               GetStorageAndAccountEventOptions(message) ??
               GetConfigEventOptions(message) ??
               GetUserAndLoggingEventOptions(message) ??
               GetScheduledScanEventOptions(message) ??
               GetCredentialReEncryptionEventOptions(message) ??
               GetInfraReEncryptionEventOptions(message) ??
               GetDataReEncryptionEventOptions(message) ??
               throw new ArgumentOutOfRangeException(nameof(message), message.GetType().Name, "Unrecognized event type");
    }

    /// <summary>
    /// Returns null for any name not listed, so GetOptions can move on to the next helper.
    /// GetMultipleScanInstancesEvent shares the "GetMultipleScanInstanceEvent" key with
    /// GetScanInstancesEvent in GetScanInstanceEventOptions, so both types resolve the same
    /// options.
    /// </summary>
    private static EventBusOptions? GetScanEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(DeleteScanEvent) => JobDispatcherEvents.GetOptions("DeleteScan"),
            nameof(DeleteRtpScanEvent) => JobDispatcherEvents.GetOptions("DeleteRtpScan"),
            nameof(StartScanEvent) => JobDispatcherEvents.GetOptions("StartScan"),
            nameof(RetrieveLogsRpcEvent) => JobDispatcherEvents.GetOptions("RetrieveLogs"),
            nameof(GetMultipleScanInstancesEvent) => JobDispatcherEvents.GetOptions("GetMultipleScanInstanceEvent"),
            _ => null
        };
    }

    /// <summary>
    /// Three keys equal the type name through nameof, while GetScanPoolsEvent maps to the literal
    /// "GetMultipleScanPoolsEvent". Renaming a type changes the first kind of key but not the
    /// second.
    /// </summary>
    private static EventBusOptions? GetScanPoolEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(GetScanPoolsEvent) => JobDispatcherEvents.GetOptions("GetMultipleScanPoolsEvent"),
            nameof(AddScanPoolEvent) => JobDispatcherEvents.GetOptions(nameof(AddScanPoolEvent)),
            nameof(UpdateScanPoolEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateScanPoolEvent)),
            nameof(DeleteScanPoolEvent) => JobDispatcherEvents.GetOptions(nameof(DeleteScanPoolEvent)),
            _ => null
        };
    }

    private static EventBusOptions? GetScanInstanceEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(GetScanInstancesEvent) => JobDispatcherEvents.GetOptions("GetMultipleScanInstanceEvent"),
            nameof(AddScanInstanceEvent) => JobDispatcherEvents.GetOptions(nameof(AddScanInstanceEvent)),
            nameof(UpdateScanInstanceEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateScanInstanceEvent)),
            nameof(DeleteScanInstanceEvent) => JobDispatcherEvents.GetOptions(nameof(DeleteScanInstanceEvent)),
            _ => null
        };
    }

    /// <summary>
    /// RefreshAllWorkflowsSupportedTechnologiesEvent uses the same key here as in
    /// PublishRefreshAllWorkflowsSupportedTechnologiesEvent, so either route reaches identical
    /// options.
    /// </summary>
    private static EventBusOptions? GetWorkflowEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(GetWorkflowsEvent) => JobDispatcherEvents.GetOptions("GetMultipleWorkflowEvent"),
            nameof(AddWorkflowEvent) => JobDispatcherEvents.GetOptions(nameof(AddWorkflowEvent)),
            nameof(UpdateWorkflowEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateWorkflowEvent)),
            nameof(DeleteWorkflowEvent) => JobDispatcherEvents.GetOptions(nameof(DeleteWorkflowEvent)),
            nameof(GetSingleWorkflowEvent) => JobDispatcherEvents.GetOptions(nameof(GetSingleWorkflowEvent)),
            nameof(RefreshAllWorkflowsSupportedTechnologiesEvent) => JobDispatcherEvents.GetOptions(nameof(RefreshAllWorkflowsSupportedTechnologiesEvent)),
            _ => null
        };
    }

    /// <summary>
    /// Every key in this helper is the type name through nameof, so renaming any of these six types
    /// changes the options key it resolves.
    /// </summary>
    private static EventBusOptions? GetStorageAndAccountEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(AccountDbQueryEvent) => JobDispatcherEvents.GetOptions(nameof(AccountDbQueryEvent)),
            nameof(StorageDbQueryEvent) => JobDispatcherEvents.GetOptions(nameof(StorageDbQueryEvent)),
            nameof(AddVPackStorageEvent) => JobDispatcherEvents.GetOptions(nameof(AddVPackStorageEvent)),
            nameof(UpdateVPackStorageEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateVPackStorageEvent)),
            nameof(DeleteVPackStorageEvent) => JobDispatcherEvents.GetOptions(nameof(DeleteVPackStorageEvent)),
            nameof(GetScanWorkflowSnapshotsFromScanEvent) => JobDispatcherEvents.GetOptions(nameof(GetScanWorkflowSnapshotsFromScanEvent)),
            _ => null
        };
    }

    /// <summary>
    /// GetNotificationsConfigEvent is the one entry here whose key differs from its type name: it
    /// maps to the literal "GetNotificationConfigEvent", without the "s".
    /// </summary>
    private static EventBusOptions? GetConfigEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(UpdateVPackSmtpEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateVPackSmtpEvent)),
            nameof(UpdateVPackNotificationsEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateVPackNotificationsEvent)),
            nameof(UpdateVPackRetentionEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateVPackRetentionEvent)),
            nameof(GetSmtpConfigEvent) => JobDispatcherEvents.GetOptions(nameof(GetSmtpConfigEvent)),
            nameof(GetNotificationsConfigEvent) => JobDispatcherEvents.GetOptions("GetNotificationConfigEvent"),
            _ => null
        };
    }

    /// <summary>
    /// Every key except the one for DeleteRefreshTokenRpcEvent is a literal that drops the
    /// "RpcEvent" suffix or replaces it with "Event". For example, GetUsersRpcEvent resolves
    /// "GetUsersEvent" and RetrieveExternalLoggersRpcEvent resolves "RetrieveExternalLoggers".
    /// </summary>
    private static EventBusOptions? GetUserAndLoggingEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(RetrieveExternalLoggersRpcEvent) => JobDispatcherEvents.GetOptions("RetrieveExternalLoggers"),
            nameof(ModifyExternalLoggerRpcEvent) => JobDispatcherEvents.GetOptions("ModifyExternalLogger"),
            nameof(GetUsersRpcEvent) => JobDispatcherEvents.GetOptions("GetUsersEvent"),
            nameof(GetUserQueryRpcEvent) => JobDispatcherEvents.GetOptions("GetUserQueryEvent"),
            nameof(DeleteRefreshTokenRpcEvent) => JobDispatcherEvents.GetOptions(nameof(DeleteRefreshTokenRpcEvent)),
            _ => null
        };
    }

    /// <summary>
    /// Only two scheduled-scan messages are mapped here. ScheduledScanDbQueryEvent resolves to
    /// "GetScheduledScanQueryDbEvent", the key PublishGetScheduledScanQueryDbRpcEvent also uses.
    /// </summary>
    private static EventBusOptions? GetScheduledScanEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(UpdateScheduledScanEvent) => JobDispatcherEvents.GetOptions(nameof(UpdateScheduledScanEvent)),
            nameof(ScheduledScanDbQueryEvent) => JobDispatcherEvents.GetOptions("GetScheduledScanQueryDbEvent"),
            _ => null
        };
    }

    /// <summary>
    /// Accounts, API keys and tokens each have a ReEncrypt, a Promote and a Rollback event, nine
    /// entries in all, each keyed by its own type name.
    /// </summary>
    private static EventBusOptions? GetCredentialReEncryptionEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(ReEncryptAccountsEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptAccountsEvent)),
            nameof(PromoteAccountsEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteAccountsEvent)),
            nameof(RollbackAccountsEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackAccountsEvent)),
            nameof(ReEncryptApiKeysEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptApiKeysEvent)),
            nameof(PromoteApiKeysEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteApiKeysEvent)),
            nameof(RollbackApiKeysEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackApiKeysEvent)),
            nameof(ReEncryptTokensEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptTokensEvent)),
            nameof(PromoteTokensEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteTokensEvent)),
            nameof(RollbackTokensEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackTokensEvent)),
            _ => null
        };
    }

    /// <summary>
    /// The same ReEncrypt, Promote and Rollback set for four more targets, twelve entries, each
    /// keyed by its own type name.
    /// </summary>
    private static EventBusOptions? GetInfraReEncryptionEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(ReEncryptSmtpEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptSmtpEvent)),
            nameof(PromoteSmtpEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteSmtpEvent)),
            nameof(RollbackSmtpEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackSmtpEvent)),
            nameof(ReEncryptRabbitMQHeadersEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptRabbitMQHeadersEvent)),
            nameof(PromoteRabbitMQHeadersEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteRabbitMQHeadersEvent)),
            nameof(RollbackRabbitMQHeadersEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackRabbitMQHeadersEvent)),
            nameof(ReEncryptLicenseEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptLicenseEvent)),
            nameof(PromoteLicenseEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteLicenseEvent)),
            nameof(RollbackLicenseEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackLicenseEvent)),
            nameof(ReEncryptSsoEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptSsoEvent)),
            nameof(PromoteSsoEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteSsoEvent)),
            nameof(RollbackSsoEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackSsoEvent)),
            _ => null
        };
    }

    /// <summary>
    /// Scheduled-job subscriptions take a handler that returns a plain Task, so no reply goes back
    /// to the publisher. The key is the event type name.
    /// </summary>
    public async Task SubscribeToAddScheduledJobEvent(Func<AddScheduledJobEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(AddScheduledJobEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    public async Task SubscribeToScheduledJobCompletionEvent(Func<ScheduledJobCompletionEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(ScheduledJobCompletionEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    /// <summary>
    /// The options come from GetExecuteJobOptions with a queue name supplied by the caller instead
    /// of a fixed key, so where the message goes depends on callbackQueue at each call.
    /// </summary>
    public async Task PublishExecuteScheduledJobEvent(ExecuteScheduledJobEvent message, string callbackQueue, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetExecuteJobOptions(callbackQueue);
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <summary>
    /// Builds its options through the same GetExecuteJobOptions call as
    /// PublishExecuteScheduledJobEvent. The parameter order is reversed between the two:
    /// callbackQueue comes first here and message comes first there.
    /// </summary>
    public async Task PublishJobCompletedCallback(string callbackQueue, JobCompletedCallbackEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await EventBus.Publish(message, JobDispatcherEvents.GetExecuteJobOptions(callbackQueue), cancellationToken);
    }

    /// <summary>
    /// Heartbeats arrive through a one-way subscription keyed by the event type name.
    /// </summary>
    public async Task SubscribeToExecutorHeartbeatEvent(Func<ExecutorHeartbeatEvent, CancellationToken, Task> handler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = JobDispatcherEvents.GetOptions(nameof(ExecutorHeartbeatEvent));
        await EventBus.Subscribe(options, handler, cancellationToken);
    }

    /// <summary>
    /// The last helper in the GetOptions chain. The three workflow-snapshot keys and the three
    /// snapshot-remediation keys are literals that drop "Scan" from the type name; for example,
    /// ReEncryptAccountScanWorkflowSnapshotsEvent resolves
    /// "ReEncryptAccountWorkflowSnapshotsEvent". The remaining keys are type names through nameof.
    /// </summary>
    private static EventBusOptions GetDataReEncryptionEventOptions(EventBusInternalMessage message)
    {
        return message.GetType().Name switch
        {
            nameof(ReEncryptAccountScanWorkflowSnapshotsEvent) => JobDispatcherEvents.GetOptions("ReEncryptAccountWorkflowSnapshotsEvent"),
            nameof(PromoteAccountScanWorkflowSnapshotsEvent) => JobDispatcherEvents.GetOptions("PromoteAccountWorkflowSnapshotsEvent"),
            nameof(RollbackAccountScanWorkflowSnapshotsEvent) => JobDispatcherEvents.GetOptions("RollbackAccountWorkflowSnapshotsEvent"),
            nameof(ReEncryptAccountRemediationsEvent) => JobDispatcherEvents.GetOptions(nameof(ReEncryptAccountRemediationsEvent)),
            nameof(PromoteAccountRemediationsEvent) => JobDispatcherEvents.GetOptions(nameof(PromoteAccountRemediationsEvent)),
            nameof(RollbackAccountRemediationsEvent) => JobDispatcherEvents.GetOptions(nameof(RollbackAccountRemediationsEvent)),
            nameof(ReEncryptScanWorkflowSnapshotRemediationsEvent) => JobDispatcherEvents.GetOptions("ReEncryptWorkflowSnapshotRemediationsEvent"),
            nameof(PromoteScanWorkflowSnapshotRemediationsEvent) => JobDispatcherEvents.GetOptions("PromoteWorkflowSnapshotRemediationsEvent"),
            nameof(RollbackScanWorkflowSnapshotRemediationsEvent) => JobDispatcherEvents.GetOptions("RollbackWorkflowSnapshotRemediationsEvent"),
            nameof(BeginReEncryptionEvent) => JobDispatcherEvents.GetOptions(nameof(BeginReEncryptionEvent)),
            nameof(DataReEncryptionAcknowledgedEvent) => JobDispatcherEvents.GetOptions(nameof(DataReEncryptionAcknowledgedEvent)),
            nameof(StartAutodiscoveryJobOnDemandEvent) => JobDispatcherEvents.GetOptions(nameof(StartAutodiscoveryJobOnDemandEvent)),
            _ => null
        };
    }
}
