/*
 * Central table of event bus settings for the remediations service. It holds constant keys and
 * routing key prefixes, plus a map from each key to its queue, exchange, exchange type, routing
 * key and optional RPC timeout. Callers fetch settings with GetOptions, while the helper methods
 * build direct-exchange and fanout settings. Private constants name exchanges and queues that are
 * used only inside the map.
 */
using System;
using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

public static class RemediationsEvents
{
    public const string RemediationActionStartRoutingKeyPrefix = "remediation_action_start_";
    /// <summary>
    /// nameof yields the bare class name, so this key equals the event type's name, and renaming
    /// that class changes the key.
    /// </summary>
    public const string RemediationActionCompletedEvent = nameof(RemediationActionCompletedEvent);
    public const string TriggeredActionCompletedEvent = nameof(TriggeredActionCompletedEvent);
    public const string GetSingleScanInstance = "GetSingleScanInstanceEvent";
    public const string ObjectIdentityDbRequestRpc = "ObjectIdentityDbRequestRpcEvent";
    public const string ObjectInformationDbRpc = "ObjectInformationDbRpcEvent";
    public const string DeleteFolders = "DeleteFoldersEvent";
    public const string RemediationToRemediationsSdkExchange = "remediations_to_remediations_sdk";

    /// <summary>
    /// Private names such as this exchange are used only by the map and cannot be reached from
    /// callers.
    /// </summary>
    const string ScanInstanceExchange = "scan_instance";

    public const string QueueTag = "_queue";
    public const string RemediationActionPreProcessRoutingKeyPrefix = "remediation_action_preprocess_";
    public const string RemediationActionPostProcessRoutingKeyPrefix = "remediation_action_postprocess_";
    public const string GetObjectInformationRoutingKeyPrefix = "get_object_information_";
    public const string DeleteFoldersSpecificRoutingKeyPrefix = "delete_folders_specific_";
    public const string TriggeredActionStartRoutingKeyPrefix = "triggered_action_start_";
    /// <summary>
    /// The CancelFile key is private, but GetOptions still finds it through an equal string value.
    /// </summary>
    const string CancelFile = "CancelFile";
    const string CancelFileRemediationsQueue = "cancel_file_remediations";
    const string RemediationsExchange = "remediations_sdk_to_remediations";
    public const string StorageDbQueryEvent = nameof(StorageDbQueryEvent);
    const string StoragesExchange = "storages";
    public const string GetScan = "GetScanEvent";
    public const string GetSingleWorkflow = "GetSingleWorkflowEvent";
    const string WorkflowExchange = "workflow";
    public const string AccountDbQuery = "AccountDbQueryEvent";
    const string AccountsExchange = "accounts";
    public const string GetTelemetryConfig = "GetTelemetryConfigEvent";

    /// <summary>
    /// Built once when the class is first used. The collection initializer calls Add, so a repeated
    /// key would make type initialization fail, and every later use of the class would then throw.
    /// Three RPC entries get EventBusOptions.RpcLongTimeout; the rest have no timeout.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            GetSingleScanInstance,
            GetDirectEventBusOptions("get_scan_instance_queue", ScanInstanceExchange, "get_scan_instance", EventBusOptions.RpcLongTimeout)
        },
        {
            ObjectIdentityDbRequestRpc,
            GetDirectEventBusOptions("object_identity_db_queue", RemediationsExchange, "object_identity_db", EventBusOptions.RpcLongTimeout)
        },
        {
            ObjectInformationDbRpc,
            GetDirectEventBusOptions("object_information_db_queue", RemediationsExchange, "object_information_db", EventBusOptions.RpcLongTimeout)
        },
        {
            RemediationActionCompletedEvent,
            GetDirectEventBusOptions("remediation_completed_queue", RemediationsExchange, "remediation_completed")
        },
        {
            TriggeredActionCompletedEvent,
            GetDirectEventBusOptions("triggered_action_completed_queue", RemediationsExchange, "triggered_action_completed")
        },
        {
            CancelFile,
            EventBusOptions.ForFanoutSubscriber(CancelFileRemediationsQueue, "files_exchange", new FanoutSubscriberQueueOptions())
        },

        {
            DeleteFolders,
            GetDirectEventBusOptions("delete_empty_folders", "remediations", "delete_empty_folders")
        },
        {
            StorageDbQueryEvent,
            GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query")
        },
        {
            GetScan,
            GetDirectEventBusOptions("get_scan_queue", "scan", "get_scan")
        },
        {
            GetSingleWorkflow,
            GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow")
        },
        {
            AccountDbQuery,
            GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query")
        },
        {
            GetTelemetryConfig,
            // non-durable, as 012 declares it
            new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null))
        }
    };

    /// <summary>
    /// Looks up settings by key. The dictionary indexer throws KeyNotFoundException for any key not
    /// in the map, including the routing key prefix constants, which are not keys.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }

    /// <summary>
    /// Direct exchange settings with default queue options and no timeout.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new(queueName, exchange, "direct", routingKey, new QueueOptions(), null);
    }

    /// <summary>
    /// Same as the three-argument form but with an explicit timeout, used by the RPC entries that
    /// need RpcLongTimeout.
    /// </summary>
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
    {
        return new(queueName, exchange, "direct", routingKey, new QueueOptions(), timeout);
    }

    /// <summary>
    /// Fanout subscriber settings on the fixed telemetry reconfiguration exchange; the caller
    /// supplies the base queue name, and default subscriber queue options apply.
    /// </summary>
    public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string baseQueueName)
    {
        return EventBusOptions.ForFanoutSubscriber(
            baseQueueName,
            "reconfigure_telemetry_exchange",
            new FanoutSubscriberQueueOptions());
    }
}
