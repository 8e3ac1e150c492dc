/*
 * Maps string event keys to event bus settings for the scanning module's messages. A static
 * dictionary holds fixed queue, exchange, routing key and timeout settings, and GetOptions looks
 * them up by key. Most entries are direct-exchange request queues built by the two
 * GetDirectEventBusOptions overloads. The ready-for-scan and scan-instance-updated entries are
 * fanout competing consumers. Per-priority ready-for-scan and object-scanned settings can also be
 * built on demand, by composing queue and exchange names from a prefix and a MessagePriority
 * suffix.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event bus keys and options for the scanning events
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for events")]
internal static class ScanningEvents
{
    /// <summary>
    /// Several direct entries in Options share these exchanges and are told apart by their routing
    /// keys; for example, scan_pool carries add_scan_pool, update_scan_pool and the other pool
    /// routing keys.
    /// </summary>
    private const string WorkflowExchange = "workflow";
    private const string ScanExchange = "scan";
    private const string StatisticsExchange = "statistics";
    private const string StoragesExchange = "storages";
    private const string ScanPoolExchange = "scan_pool";
    private const string ScanInstanceExchange = "scan_instance";

    /// <summary>
    /// These are the keys into Options, and GetOptions must be called with one of them. The
    /// dictionary initializer adds each key, so two constants with equal values would throw while
    /// the type initializes.
    /// </summary>
    public const string GetScan = "GetScanEvent";
    internal const string ObjectGetScanInstanceResult = "ObjectGetScanInstanceResultEvent";
    /// <summary>
    /// The three priority keys resolve to the same queue and exchange names that
    /// GetObjectReadyForScanOptions builds for High, Medium and Low.
    /// </summary>
    internal const string ObjectReadyForScanHigh = "ObjectReadyForScanEventHigh";
    internal const string ObjectReadyForScanMedium = "ObjectReadyForScanEventMedium";
    internal const string ObjectReadyForScanLow = "ObjectReadyForScanEventLow";
    internal const string GenerateDownloadObjectInformation = "GenerateDownloadObjectInformationEvent";
    internal const string ScanInstanceUnavailable = "ScanInstanceUnavailableEvent";
    internal const string TriggerStatisticsOrchestration = "TriggerStatisticsOrchestrationEvent";
    internal const string GetSingleWorkflow = "GetSingleWorkflowEvent";
    internal const string TestScanInstance = "TestScanInstanceEvent";
    internal const string RetrieveArchiveResults = "RetrieveArchiveResults";
    internal const string ProcessRemainingArchiveFiles = "ProcessRemainingArchiveFiles";
    public const string StorageDbQueryEvent = "StorageDbQueryEvent";

    public const string AddScanPool = "AddScanPoolEvent";
    public const string UpdateScanPool = "UpdateScanPoolEvent";
    public const string DeleteScanPool = "DeleteScanPoolEvent";
    public const string GetSingleScanPool = "GetSingleScanPoolEvent";
    public const string GetMultipleScanPools = "GetMultipleScanPoolsEvent";
    public const string ImportScanPool = "ImportScanPoolEvent";

    public const string AddScanInstance = "AddScanInstanceEvent";
    public const string UpdateScanInstance = "UpdateScanInstanceEvent";
    public const string DeleteScanInstance = "DeleteScanInstanceEvent";
    public const string GetSingleScanInstance = "GetSingleScanInstanceEvent";
    public const string GetMultipleScanInstances = "GetMultipleScanInstanceEvent";
    public const string ImportScanInstance = "ImportScanInstanceEvent";

    /// <summary>
    /// Registered as a fanout competing consumer on its own exchange, unlike the direct scan
    /// instance requests that share scan_instance.
    /// </summary>
    public const string ScanInstanceUpdated = "ScanInstanceUpdatedEvent";
    private const string ScanInstanceUpdatedFanoutExchange = "scan_instance_updated";

    /// <summary>
    /// Only the GetMultipleScanPools entry uses this timeout. It must stay declared above Options:
    /// static initializers run in text order, so if it moved below, Options would be built while it
    /// still held TimeSpan.Zero.
    /// </summary>
    private static readonly TimeSpan GetMultipleScanPoolsRpcTimeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Five request entries use EventBusOptions.RpcLongTimeout, GetMultipleScanPools uses the 20
    /// second value, and the other direct entries pass no timeout.
    /// GenerateDownloadObjectInformation is the only direct entry on a literal exchange,
    /// scanning_discovery, rather than on one of the constants.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { ObjectGetScanInstanceResult, GetDirectEventBusOptions("object_scan_instance_result_queue", ScanInstanceExchange, "object_scan_instance_result") },
        { ObjectReadyForScanLow, EventBusOptions.ForFanoutCompetingConsumer("object_ready_for_scan_queue_Low", "scanning_low") },
        { ObjectReadyForScanMedium, EventBusOptions.ForFanoutCompetingConsumer("object_ready_for_scan_queue_Medium", "scanning_medium") },
        { ObjectReadyForScanHigh, EventBusOptions.ForFanoutCompetingConsumer("object_ready_for_scan_queue_High", "scanning_high") },
        { ScanInstanceUnavailable, GetDirectEventBusOptions("scan_instance_unavailable_queue", ScanInstanceExchange, "scan_instance_unavailable") },
        { GenerateDownloadObjectInformation, GetDirectEventBusOptions("request_object_download_queue", "scanning_discovery", "request_object_download", EventBusOptions.RpcLongTimeout) },
        { TriggerStatisticsOrchestration, GetDirectEventBusOptions("trigger_statistics_orchestration_queue", StatisticsExchange, "trigger_statistics_orchestration") },
        { GetSingleWorkflow, GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow", EventBusOptions.RpcLongTimeout) },
        { TestScanInstance, GetDirectEventBusOptions("test_scan_instance_queue", ScanInstanceExchange, "test_scan_instance") },
        { StorageDbQueryEvent, GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query", EventBusOptions.RpcLongTimeout) },
        { GetScan, GetDirectEventBusOptions("get_scan_queue", ScanExchange, "get_scan") },
        { RetrieveArchiveResults, GetDirectEventBusOptions("retrieve_archive_results_queue", ScanExchange, "retrieve_archive_results", EventBusOptions.RpcLongTimeout) },
        { ProcessRemainingArchiveFiles, GetDirectEventBusOptions("process_remaining_archive_files_queue", ScanExchange, "process_remaining_archive_files", EventBusOptions.RpcLongTimeout) },

        { AddScanPool, GetDirectEventBusOptions("add_scan_pool_queue", ScanPoolExchange, "add_scan_pool") },
        { UpdateScanPool, GetDirectEventBusOptions("update_scan_pool_queue", ScanPoolExchange, "update_scan_pool") },
        { DeleteScanPool, GetDirectEventBusOptions("delete_scan_pool_queue", ScanPoolExchange, "delete_scan_pool") },
        { GetSingleScanPool, GetDirectEventBusOptions("get_scan_pool_queue", ScanPoolExchange, "get_scan_pool") },
        { GetMultipleScanPools, GetDirectEventBusOptions("get_scan_pools_queue", ScanPoolExchange, "get_scan_pools", GetMultipleScanPoolsRpcTimeout) },
        { ImportScanPool, GetDirectEventBusOptions("import_scan_pools_queue", ScanPoolExchange, "import_scan_pools") },

        { AddScanInstance, GetDirectEventBusOptions("add_scan_instance_queue", ScanInstanceExchange, "add_scan_instance") },
        { UpdateScanInstance, GetDirectEventBusOptions("update_scan_instance_queue", ScanInstanceExchange, "update_scan_instance") },
        { DeleteScanInstance, GetDirectEventBusOptions("delete_scan_instance_queue", ScanInstanceExchange, "delete_scan_instance") },
        { GetSingleScanInstance, GetDirectEventBusOptions("get_scan_instance_queue", ScanInstanceExchange, "get_scan_instance") },
        { GetMultipleScanInstances, GetDirectEventBusOptions("get_scan_instances_queue", ScanInstanceExchange, "get_scan_instances") },
        { ImportScanInstance, GetDirectEventBusOptions("import_scan_instances_queue", ScanInstanceExchange, "import_scan_instances") },

        { ScanInstanceUpdated, EventBusOptions.ForFanoutCompetingConsumer("scan_instance_updated_workflowmanager_queue", ScanInstanceUpdatedFanoutExchange) },
    };

    /// <summary>
    /// Returns the event bus options registered for the given key
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        // A key not listed in Options throws KeyNotFoundException instead of returning null.
        // Object scanned settings are not registered and come only from GetObjectScannedOptions.
        return Options[key];
    }

    /// <summary>
    /// Direct exchange on durable queues, as the other services declare them, and a null timeout,
    /// so the bus default applies.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions(), null);
    }

    /// <summary>
    /// Same settings as the overload above, with an explicit timeout for requests that need other
    /// than the bus default, for example 20 seconds for listing scan pools.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions(), timeout);
    }

    /// <summary>
    /// Returns the options of the object scanned event for the given priority
    /// </summary>
    public static EventBusOptions GetObjectScannedOptions(MessagePriority priority)
    {
        // For MessagePriority.Medium this builds queue object_scanned_queue_Medium on exchange
        // scanning_remediation_medium, the same pair that ScanningFanoutQueues lists among its
        // publisher settings.
        return EventBusOptions.ForFanoutCompetingConsumer(GetObjectScannedQueueName("object_scanned_queue", priority), GetExchangeName("scanning_remediation", priority));
    }

    /// <summary>
    /// Returns the options of the object ready for scan event for the given priority
    /// </summary>
    public static EventBusOptions GetObjectReadyForScanOptions(MessagePriority priority)
    {
        // For High this yields queue object_ready_for_scan_queue_High on exchange scanning_high,
        // matching the ObjectReadyForScanHigh entry in Options.
        return EventBusOptions.ForFanoutCompetingConsumer(GetObjectReadyForScanQueueName("object_ready_for_scan_queue", priority), GetExchangeName("scanning", priority));
    }

    private static string GetExchangeName(string queueNamePrefix, MessagePriority priority)
    {
        // Exchange suffixes are lower case while queue suffixes are capitalised, so this builder
        // cannot replace the queue name builders without renaming queues. Any priority other than
        // High or Medium, including undefined enum values, falls to the low suffix.
        return priority switch
        {
            MessagePriority.High => queueNamePrefix + "_high",
            MessagePriority.Medium => queueNamePrefix + "_medium",
            MessagePriority.Low => queueNamePrefix + "_low",
            _ => queueNamePrefix + "_low",
        };
    }

    /// <summary>
    /// Same mapping as GetObjectScannedQueueName. A priority value outside the three named ones
    /// ends up on the _Low queue, so no value is rejected.
    /// </summary>
    private static string GetObjectReadyForScanQueueName(string prefix, MessagePriority priority)
    {
        return priority switch
        {
            MessagePriority.High => prefix + "_High",
            MessagePriority.Medium => prefix + "_Medium",
            MessagePriority.Low => prefix + "_Low",
            _ => prefix + "_Low",
        };
    }

    private static string GetObjectScannedQueueName(string prefix, MessagePriority priority)
    {
        return priority switch
        {
            MessagePriority.High => prefix + "_High",
            MessagePriority.Medium => prefix + "_Medium",
            MessagePriority.Low => prefix + "_Low",
            _ => prefix + "_Low",
        };
    }
}
