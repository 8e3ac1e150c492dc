/*
 * Holds the event names and the exchange, queue and routing-key strings for the discovery event
 * bus. GetOptions looks up fixed events in a static dictionary, which maps each event-name
 * constant to direct-exchange options. A name missing from that dictionary makes the lookup throw
 * KeyNotFoundException. Object-ready-for-scan traffic has no dictionary entry; its options are
 * picked per message priority by two matching switches, and unknown priorities fall to low.
 * Telemetry reconfiguration uses per-subscriber fanout options instead.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Class containing only constants that represent events names.
/// </summary>
public static class DiscoveryEvents
{
    /// <summary>
    /// Exchange for the get_workflow entry; the snapshot entry passes the same value as a literal.
    /// </summary>
    private const string WorkflowExchange = "workflow";
    /// <summary>
    /// Exchange for the start and folder discovery entries. The on-demand entries spell "discovery"
    /// literally, so they reach the same exchange.
    /// </summary>
    private const string DiscoveryExchange = "discovery";

    #region Known Events

    /// <summary>
    /// nameof the constant itself, giving "WebHookDiscoveryObject". It keys the
    /// event_based_discovery route on gateway_discovery.
    /// </summary>
    public const string WebHookDiscoveryObject = nameof(WebHookDiscoveryObject);

    /// <summary>
    /// Value is "StartDiscoveryEvent", the event class name. It keys the start_discovery route.
    /// </summary>
    public const string StartDiscovery = nameof(StartDiscoveryEvent);
    public const string FolderDiscovery = "StartFolderDiscoveryEvent";
    /// <summary>
    /// Alias with the same string as FolderDiscovery, so either name reads the same Options entry.
    /// Adding both as keys would make the dictionary initializer throw on the duplicate.
    /// </summary>
    public const string StartFolderDiscoveryEvent = FolderDiscovery;
    /// <summary>
    /// Value is "DiscoveryRequestFinishedEvent", routed with key discovery_finished.
    /// </summary>
    public const string DiscoveryRequestFinished = nameof(DiscoveryRequestFinishedEvent);

    /// <summary>
    /// This constant and the next take their event class names. They share
    /// storage_discovery_discovery with DiscoveryRequestFinished and differ only by routing key.
    /// </summary>
    public const string ObjectDiscoveryFinished = nameof(ObjectDiscoveryFinishedEvent);
    public const string ObjectDiscoveryFailed = nameof(ObjectDiscoveryFailedEvent);


    #endregion

    #region Queues

    /// <summary>
    /// Base name only. The priority queues append _Low, _Medium or _High, and this value is not an
    /// Options key.
    /// </summary>
    public const string ObjectReadyForScanQueue = "object_ready_for_scan_queue";
    /// <summary>
    /// Same string as the queue in the ObjectNotScanned entry.
    /// </summary>
    public const string ObjectNotScannedQueue = "object_not_scanned_queue";
    
    /// <summary>
    /// This prefix and the next one are not Options keys; GetOptions throws for them.
    /// </summary>
    public const string RequestDiscoveryRoutingKeyPrefix = "request_discovery_";
    public const string RequestObjectDownloadKeyPrefix = "request_object_download_";

    public const string DiscoveryToDiscoverySdkExchange = "discovery_storage_discovery";

    /// <summary>
    /// Value is "GenerateDownloadObjectInformationEvent". It keys the request_object_download route
    /// on scanning_discovery.
    /// </summary>
    public const string GenerateDownloadObjectInformation = "GenerateDownloadObjectInformationEvent";
    #endregion
    #region On-demand entities

    /// <summary>
    /// Self-named. This constant and OnDemandFilteredDiscovery key separate queues on the discovery
    /// exchange.
    /// </summary>
    public const string OnDemandDiscovery = nameof(OnDemandDiscovery);
    public const string OnDemandFilteredDiscovery = nameof(OnDemandFilteredDiscovery);

    #endregion

    #region Gateway-Discovery

    /// <summary>
    /// Exchange of the GraphDeltaChanges entry; the WebHookDiscoveryObject entry repeats the value
    /// as a literal.
    /// </summary>
    public const string GatewayDiscoveryExchange = "gateway_discovery";
    public const string ScanCompletedRoutingKey = "scan_completed";

    /// <summary>
    /// Same value as the literal exchange of the GetScan and UpdateScan entries.
    /// </summary>
    public const string ScanExchange = "scan";
    public const string Queue = "_queue";

    #endregion
    #region Workflow

    /// <summary>
    /// The only preconfigured entry with a timeout, EventBusOptions.RpcLongTimeout; the other
    /// entries set none.
    /// </summary>
    public const string GetSingleWorkflow = "GetSingleWorkflowEvent";
    public const string GetScanWorkflowSnapshots = "GetScanWorkflowSnapshotsFromScanEvent";

    #endregion

    #region Graph

    /// <summary>
    /// Values are the RPC event class names. GraphDeltaChanges goes to gateway_discovery and
    /// ProcessDeltaChanges to discovery_graph.
    /// </summary>
    public const string GraphDeltaChanges = nameof(GraphDeltaChangesRpcEvent);
    public const string ProcessDeltaChanges = nameof(ProcessDeltaChangesRpcEvent);

    #endregion

    #region Storage/Account

    /// <summary>
    /// Self-named, matching the StorageDbQueryEvent and AccountDbQueryEvent class names. Each is
    /// routed to its own exchange below.
    /// </summary>
    public const string StorageDbQueryEvent = nameof(StorageDbQueryEvent);
    public const string AccountDbQueryEvent = nameof(AccountDbQueryEvent);

    private const string StoragesExchange = "storages";
    private const string AccountsExchange = "accounts";

    #endregion

    #region Scan

    /// <summary>
    /// Keys the get_scan route on the scan exchange; UpdateScan does the same for update_scan.
    /// </summary>
    public const string GetScan = "GetScanEvent";

    public const string UpdateScan = "UpdateScanEvent";

    // The discovery service looks these up by nameof, which gives the key itself.
    public const string GetScanEvent = GetScan;
    /// <summary>
    /// Both spellings of each scan name resolve to the same Options entry.
    /// </summary>
    public const string UpdateScanEvent = UpdateScan;

    /// <summary>
    /// Value is "ObjectNotScannedEvent", routed on discovery_remediation.
    /// </summary>
    public const string ObjectNotScanned = nameof(ObjectNotScannedEvent);
    /// <summary>
    /// Has no Options entry; its options come from GetObjectReadyForScanOptions per priority.
    /// </summary>
    public const string ObjectReadyForScan = "ObjectReadyForScanEvent";

    #endregion

    #region OPTEL
    // Per-telemetry-pod subscriber on the shared "reconfigure_telemetry_exchange".
    // Each pod gets its own queue so every pod receives every ReconfigureTelemetryEvent.
    public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string baseQueueName)
        => EventBusOptions.ForFanoutSubscriber(baseQueueName, "reconfigure_telemetry_exchange",
            new FanoutSubscriberQueueOptions());

    /// <summary>
    /// The only entry built with new EventBusOptions and explicit QueueOptions arguments instead of
    /// GetDirectEventBusOptions.
    /// </summary>
    public const string GetTelemetryConfig = "GetTelemetryConfigEvent";
    #endregion

    #region Statistics

    /// <summary>
    /// Keys the trigger_statistics_orchestration route on the statistics exchange.
    /// </summary>
    public const string TriggerStatisticsOrchestration = "TriggerStatisticsOrchestrationEvent";

    #endregion

    // Priority-based scanning queues (fanout competing-consumer pattern)
    private const string ObjectReadyForScanQueueLow = "object_ready_for_scan_queue_Low";
    /// <summary>
    /// Each priority queue pairs with the exchange of the same priority, for example Medium with
    /// scanning_medium. Both switches and the publisher list keep this pairing.
    /// </summary>
    private const string ObjectReadyForScanQueueMedium = "object_ready_for_scan_queue_Medium";
    private const string ObjectReadyForScanQueueHigh = "object_ready_for_scan_queue_High";

    // Lookup of pre-configured options
    public static EventBusOptions GetOptions(string key) => Options[key];

    // Lookup pattern for dynamically-generated queues
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
        => new(queueName, exchange, OptionsExchangeType.Direct, routingKey, new QueueOptions());

    // Lookup pattern for dynamically-generated queues with custom timeout
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
        => new(queueName, exchange, OptionsExchangeType.Direct, routingKey, new QueueOptions(), timeout);

    // Pre-configured options
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {StartDiscovery, GetDirectEventBusOptions("start_discovery_queue", DiscoveryExchange, "start_discovery")},
        {FolderDiscovery, GetDirectEventBusOptions("folder_discovery_queue", DiscoveryExchange, "folder_discovery")},
        {ObjectNotScanned, GetDirectEventBusOptions("object_not_scanned_queue", "discovery_remediation", "object_not_scanned")},
        {DiscoveryRequestFinished, GetDirectEventBusOptions("discovery_finished_queue", "storage_discovery_discovery", "discovery_finished")},
        {ObjectDiscoveryFinished, GetDirectEventBusOptions("object_discovery_finished_queue", "storage_discovery_discovery", "object_discovery_finished")},
        {ObjectDiscoveryFailed, GetDirectEventBusOptions("object_discovery_failed_queue", "storage_discovery_discovery", "object_discovery_failed")},
        {WebHookDiscoveryObject, GetDirectEventBusOptions("event_based_discovery_queue", "gateway_discovery", "event_based_discovery")},
        {GenerateDownloadObjectInformation, GetDirectEventBusOptions("request_object_download_queue", "scanning_discovery", "request_object_download")},
        {GetSingleWorkflow, GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow", EventBusOptions.RpcLongTimeout)},

        {OnDemandDiscovery, GetDirectEventBusOptions("on_demand_discovery_queue", "discovery", "on_demand_discovery")},
        {OnDemandFilteredDiscovery, GetDirectEventBusOptions("on_demand_filtered_discovery_queue", "discovery", "on_demand_filtered_discovery")},
        {GetScanWorkflowSnapshots, GetDirectEventBusOptions("get_scan_workflow_snapshots_queue", "workflow", "get_scan_workflow_snapshots")},
        {StorageDbQueryEvent, GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query")},
        {AccountDbQueryEvent, GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query")},
        {GetScan, GetDirectEventBusOptions("get_scan_queue", "scan", "get_scan")},
        {UpdateScan, GetDirectEventBusOptions("update_scan_queue", "scan", "update_scan")},
        {GetTelemetryConfig, new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", OptionsExchangeType.Direct, "get_telemetry_config", new QueueOptions(false, false, false, false, null))}, // non-durable, as 012 declares it
        {GraphDeltaChanges, GetDirectEventBusOptions("graph_delta_changes_queue", GatewayDiscoveryExchange, "graph_delta_changes")},
        {ProcessDeltaChanges, GetDirectEventBusOptions("process_delta_changes_queue", "discovery_graph", "process_delta_changes")},
        {TriggerStatisticsOrchestration, GetDirectEventBusOptions("trigger_statistics_orchestration_queue", "statistics", "trigger_statistics_orchestration")}
    };

    // ---- Object ready for scan priority-based queues ----

    // Runtime-determined — no preconfigured options, priority is a message property
    public static EventBusOptions GetObjectReadyForScanOptions(MessagePriority priority) =>
        EventBusOptions.ForFanoutCompetingConsumer(GetObjectReadyForScanQueueName(priority), GetObjectReadyForScanExchangeName(priority));

    /// <summary>
    /// Expression-bodied, so each read builds a new three-item list in High, Medium, Low order, one
    /// per priority exchange.
    /// </summary>
    public static IReadOnlyList<EventBusOptions> ObjectReadyForScanPublisherOptions =>
    [
        EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueHigh, "scanning_high"),
        EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueMedium, "scanning_medium"),
        EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueLow, "scanning_low")
    ];

    #region Private Methods

    /// <summary>
    /// Any value outside High, Medium and Low falls to scanning_low. This matches the queue switch
    /// below, so queue and exchange stay paired.
    /// </summary>
    private static string GetObjectReadyForScanExchangeName(MessagePriority priority) => priority switch
    {
        MessagePriority.High => "scanning_high",
        MessagePriority.Medium => "scanning_medium",
        MessagePriority.Low => "scanning_low",
        _ => "scanning_low"
    };

    /// <summary>
    /// Mirrors the exchange switch arm for arm; changing one without the other breaks the pairing.
    /// </summary>
    private static string GetObjectReadyForScanQueueName(MessagePriority priority) => priority switch
    {
        MessagePriority.High => ObjectReadyForScanQueueHigh,
        MessagePriority.Medium => ObjectReadyForScanQueueMedium,
        MessagePriority.Low => ObjectReadyForScanQueueLow,
        _ => ObjectReadyForScanQueueLow
    };

    #endregion
}
