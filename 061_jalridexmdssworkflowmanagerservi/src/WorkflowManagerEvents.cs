/*
 * Maps each event name the workflow manager uses to the message bus wiring it needs: exchange,
 * exchange type, queue name, routing key and, for some events, an RPC timeout. The event name
 * strings are the keys of the static Options dictionary, which is built once when the class is
 * first used; GetOptions looks an entry up by that string. Most entries come from
 * GetDirectEventBusOptions, which fixes the exchange type to "direct" and uses default
 * QueueOptions, while the fanout entries use EventBusOptions' fanout factories instead. The
 * telemetry reconfiguration subscriber is not in the dictionary and is built on each call from a
 * base name the caller supplies.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// Every member is static and the dictionary is only read after initialization, so the class
    /// holds no per-call state; adding an event means adding both a name constant and a matching
    /// Options entry, or GetOptions will not find it.
    /// </summary>
    internal static class WorkflowManagerEvents
    {
        #region Exchange constants

        /// <summary>
        /// Exchange names are private, so outside code reaches them only through the options that
        /// GetOptions returns. Several entries below pass exchange names as literals ("scan",
        /// "remediations", "to_notification", "graph_subscription", "gateway_dispatcher",
        /// "job_dispatcher"), so renaming one of these constants does not move those entries.
        /// </summary>
        private const string ScanExchange = "scan";
        private const string ScheduledScanExchange = "scheduled_scan";
        private const string ScanPoolExchange = "scan_pool";
        private const string ScanInstanceExchange = "scan_instance";
        private const string StoragesExchange = "storages";
        private const string WorkflowExchange = "workflow";
        private const string DiscoveryExchange = "discovery";
        /// <summary>
        /// Used only by the ScanInstanceUpdated entry, which reads this exchange as a fanout
        /// competing consumer rather than through a direct binding.
        /// </summary>
        private const string ScanInstanceUpdatedFanoutExchange = "scan_instance_updated";
        /// <summary>
        /// Used only by the RequestStopScan entry, which is a fanout publisher and is given just
        /// this exchange and publisher queue options, with no queue name or routing key.
        /// </summary>
        private const string ScanExchangeFanout = "scan_fanout";

        #endregion Exchange constants

        #region Event name constants

        /// <summary>
        /// The string values, not the constant names, are the dictionary keys and what callers pass
        /// to GetOptions. If two constants held the same value, the collection initializer's Add
        /// would throw and the whole class would fail to initialize.
        /// </summary>
        public const string AddScanPool = "AddScanPoolEvent";
        public const string UpdateScanPool = "UpdateScanPoolEvent";
        public const string DeleteScanPool = "DeleteScanPoolEvent";
        public const string GetSingleScanPool = "GetSingleScanPoolEvent";
        /// <summary>
        /// The only entry that uses GetMultipleScanPoolsRpcTimeout, so this request waits 20
        /// seconds instead of the default or the long timeout.
        /// </summary>
        public const string GetMultipleScanPools = "GetMultipleScanPoolsEvent";
        public const string ImportScanPool = "ImportScanPoolEvent";

        public const string AddScanInstance = "AddScanInstanceEvent";
        public const string UpdateScanInstance = "UpdateScanInstanceEvent";
        public const string DeleteScanInstance = "DeleteScanInstanceEvent";
        public const string GetSingleScanInstance = "GetSingleScanInstanceEvent";
        public const string ImportScanInstance = "ImportScanInstanceEvent";

        /// <summary>
        /// Scan instance validation is routed on ScanInstanceExchange, while the scan pool variant
        /// on the next line goes to ScanPoolExchange.
        /// </summary>
        public const string WorkflowValidationScanInstance = "WorkflowValidationScanInstanceEvent";
        public const string WorkflowValidationScanPool = "WorkflowValidationScanPoolEvent";

        /// <summary>
        /// Wired as a fanout competing consumer on a fixed queue,
        /// "scan_instance_updated_workflowmanager_queue".
        /// WorkflowManagerFanoutQueues.ScanInstanceUpdatedQueueName holds the same literal, so both
        /// must change together.
        /// </summary>
        public const string ScanInstanceUpdated = "ScanInstanceUpdatedEvent";

        /// <summary>
        /// Its entry writes the exchange as the literal "scan", which equals ScanExchange's value,
        /// so it shares that exchange with the other scan events.
        /// </summary>
        public const string GetScan = "GetScanEvent";
        public const string CreateRtpScan = "CreateRtpScanEvent";
        /// <summary>
        /// ConfigureRtpScan, DeleteScan, DeleteRtpScan, StartScan, ScanCompleted and ImportScan
        /// pass EventBusOptions.RpcLongTimeout. CreateRtpScan, UpdateScan and StopScan use the
        /// three-argument helper and so keep EventBusOptions' default timeout.
        /// </summary>
        public const string ConfigureRtpScan = "ConfigureRtpScanEvent";
        public const string UpdateScan = "UpdateScanEvent";
        public const string DeleteScan = "DeleteScanEvent";
        public const string DeleteRtpScan = "DeleteRtpScanEvent";
        public const string StartScan = "StartScanEvent";
        public const string StopScan = "StopScanEvent";
        public const string ScanCompleted = "ScanCompletedEvent";
        public const string ImportScan = "ImportScanEvent";

        /// <summary>
        /// The remediation events are routed on WorkflowExchange; only DeleteEmptyFolders uses the
        /// literal "remediations" exchange.
        /// </summary>
        public const string AddRemediation = "AddRemediationEvent";
        public const string UpdateRemediation = "UpdateRemediationEvent";
        public const string DeleteRemediation = "DeleteRemediationEvent";
        public const string GetRemediations = "GetRemediationsEvent";

        public const string AddWorkflow = "AddWorkflowEvent";
        public const string UpdateWorkflow = "UpdateWorkflowEvent";
        public const string DeleteWorkflow = "DeleteWorkflowEvent";
        public const string GetSingleWorkflow = "GetSingleWorkflowEvent";
        public const string GetMultipleWorkflow = "GetMultipleWorkflowEvent";
        public const string SetDefaultWorkflow = "SetDefaultWorkflowEvent";
        /// <summary>
        /// Its queue is "import_workflow_queue" but its routing key is "import_workflows", so the
        /// queue name cannot be derived from the routing key here.
        /// </summary>
        public const string ImportWorkflow = "ImportWorkflowEvent";

        /// <summary>
        /// Both statistics snapshot events are routed on StatisticsExchange with the default
        /// timeout; the mixed-case "SnapShots" appears only in the constant names and values.
        /// </summary>
        public const string UpdateWorkflowSnapShotsRemediationsStatistics = "UpdateWorkflowSnapShotsRemediationsStatisticsEvent";
        public const string GenerateWorkflowSnapShotsRemediationsStatistics = "GenerateWorkflowSnapShotsRemediationsStatisticsEvent";
        /// <summary>
        /// The value ends in "FromScanEvent" while the name does not; lookups match on the value,
        /// so callers must pass this constant rather than a string built from its name.
        /// </summary>
        internal const string GetScanWorkflowSnapshots = "GetScanWorkflowSnapshotsFromScanEvent";
        internal const string GetScanWorkflowSnapshot = "GetScanWorkflowSnapshotEvent";
        /// <summary>
        /// This import and both RefreshWorkflowSupportedTechnologies events pass
        /// EventBusOptions.RpcLongTimeout; the two snapshot getters above keep the default timeout.
        /// </summary>
        internal const string ImportScanWorkflowSnapshot = "ImportScanWorkflowSnapshotEvent";
        internal const string RefreshWorkflowSupportedTechnologiesEvent = "RefreshWorkflowSupportedTechnologiesEvent";
        internal const string RefreshAllWorkflowsSupportedTechnologiesEvent = "RefreshAllWorkflowsSupportedTechnologiesEvent";

        public const string StartDiscovery = "StartDiscoveryEvent";
        /// <summary>
        /// The value is "StartFolderDiscoveryEvent" although the name is FolderDiscovery. Both
        /// discovery events are routed on DiscoveryExchange.
        /// </summary>
        public const string FolderDiscovery = "StartFolderDiscoveryEvent";

        /// <summary>
        /// Wired as a fanout publisher on the "scan_fanout" exchange rather than a direct queue, so
        /// it is sent without a routing key.
        /// </summary>
        public const string RequestStopScan = "RequestStopScanEvent";

        /// <summary>
        /// These two values carry no "Event" suffix even though their constant names do. The
        /// entries route both to DiscoveryExchange, while OnDemandReprocess goes to ScanExchange.
        /// </summary>
        public const string OnDemandDiscoveryEvent = "OnDemandDiscovery";
        public const string OnDemandFilteredDiscoveryEvent = "OnDemandFilteredDiscovery";
        public const string OnDemandReprocess = "OnDemandReprocessEvent";

        public const string RefreshScanPool = "RefreshScanPoolEvent";
        /// <summary>
        /// TestScanInstance is the only scan instance event given EventBusOptions.RpcLongTimeout.
        /// </summary>
        public const string TestScanInstance = "TestScanInstanceEvent";
        public const string StorageDbQuery = "StorageDbQueryEvent";
        /// <summary>
        /// ValidateStoragePartitionEvent, StorageUpdatedEvent and AccountUpdatedEvent are all
        /// routed on StoragesExchange, including the account event.
        /// </summary>
        public const string ValidateStoragePartitionEvent = "ValidateStoragePartitionEvent";
        public const string StorageUpdatedEvent = "StorageUpdatedEvent";
        public const string AccountUpdatedEvent = "AccountUpdatedEvent";

        /// <summary>
        /// Its entry calls the EventBusOptions constructor directly, but with the same values the
        /// three-argument helper would give: "direct", default QueueOptions and no explicit
        /// timeout.
        /// </summary>
        internal const string GenerateScanStatistics = "GenerateScanStatisticsEvent";
        /// <summary>
        /// Built the same way as GenerateScanStatistics, but on the literal "to_notification"
        /// exchange, which has no constant in this class.
        /// </summary>
        internal const string ReportGenerated = "ReportGeneratedEvent";

        public const string DeleteEmptyFolders = "DeleteEmptyFoldersEvent";

        /// <summary>
        /// Its entry passes timeout by name, which selects the private four-parameter
        /// GetDirectEventBusOptions, and sets EventBusOptions.RpcLongTimeout on the
        /// "graph_subscription" exchange.
        /// </summary>
        public const string GraphSubscription = "GraphSubscriptionEvent";

        /// <summary>
        /// CreateScheduledScan and DeleteScheduledScan are routed on ScheduledScanExchange, while
        /// UpdateScheduledScan and GetScheduledScanQueryDb go to WorkflowExchange. Their queue
        /// names ("..._scan_schedule_queue") differ from their routing keys, so search for both
        /// when renaming.
        /// </summary>
        public const string CreateScheduledScan = "CreateScheduledScanEvent";
        internal const string UpdateScheduledScan = "UpdateScheduledScanEvent";
        internal const string DeleteScheduledScan = "DeleteScheduledScanEvent";
        public const string GetScheduledScanQueryDb = "GetScheduledScanQueryDbEvent";
        /// <summary>
        /// The value has no "Event" suffix. Its entry uses the literal "gateway_dispatcher"
        /// exchange.
        /// </summary>
        internal const string RemoveScheduleJobFromScheduler = "RemoveScheduleJobFromScheduler";
        /// <summary>
        /// A fanout publisher on ScanCompletedExchangeFanout;
        /// WorkflowManagerFanoutQueues.GetPublisherOptions returns this entry as its only item.
        /// </summary>
        public const string ScanCompletedFanout = "ScanCompletedFanoutEvent";
        /// <summary>
        /// An exchange name declared among the event names. As a const it is resolved at compile
        /// time, so its position relative to Options does not matter.
        /// </summary>
        private const string ScanCompletedExchangeFanout = "complete_scan_exchange_fanout";

        /// <summary>
        /// Routed on AccountsExchange, which is declared on the next line and used only by this
        /// entry.
        /// </summary>
        public const string AccountDbQueryEvent = "AccountDbQueryEvent";
        private const string AccountsExchange = "accounts";

        /// <summary>
        /// The nine ReEncrypt, Promote and Rollback events for snapshots and remediations are all
        /// routed on WorkflowExchange with the default timeout. Each queue name is its routing key
        /// plus "_queue"; for example "promote_account_remediations" becomes
        /// "promote_account_remediations_queue".
        /// </summary>
        public const string ReEncryptAccountWorkflowSnapshotsEvent = "ReEncryptAccountWorkflowSnapshotsEvent";
        public const string PromoteAccountWorkflowSnapshotsEvent = "PromoteAccountWorkflowSnapshotsEvent";
        public const string RollbackAccountWorkflowSnapshotsEvent = "RollbackAccountWorkflowSnapshotsEvent";

        public const string ReEncryptAccountRemediationsEvent = "ReEncryptAccountRemediationsEvent";
        public const string PromoteAccountRemediationsEvent = "PromoteAccountRemediationsEvent";
        public const string RollbackAccountRemediationsEvent = "RollbackAccountRemediationsEvent";

        public const string ReEncryptWorkflowSnapshotRemediationsEvent = "ReEncryptWorkflowSnapshotRemediationsEvent";
        public const string PromoteWorkflowSnapshotRemediationsEvent = "PromoteWorkflowSnapshotRemediationsEvent";
        public const string RollbackWorkflowSnapshotRemediationsEvent = "RollbackWorkflowSnapshotRemediationsEvent";


        /// <summary>
        /// Its entry uses the literal "job_dispatcher" exchange and passes QueueOptions
        /// positionally as four false values and a null, unlike the helper-built entries, which use
        /// the parameterless QueueOptions.
        /// </summary>
        public const string GetTelemetryConfig = "GetTelemetryConfigEvent";
        public const string StatisticsAcknowledgement = "StatisticsAcknowledgementEvent";
        public const string TriggerStatisticsOrchestration = "TriggerStatisticsOrchestrationEvent";

        /// <summary>
        /// StatisticsExchange carries the scan and snapshot statistics events plus the
        /// acknowledgement and orchestration triggers. GenericJobExchange carries the six scheduled
        /// job events.
        /// </summary>
        private const string StatisticsExchange = "statistics";
        private const string GenericJobExchange = "generic_job";

        /// <summary>
        /// AddScheduledJob, ScheduledJobCompletion, the three Execute cleanup jobs and
        /// ExecutorHeartbeat are each a direct binding on GenericJobExchange with the default
        /// timeout.
        /// </summary>
        public const string AddScheduledJob = "AddScheduledJobEvent";
        public const string ScheduledJobCompletion = "ScheduledJobCompletionEvent";
        public const string ExecuteScanCleanupJob = "ExecuteScanCleanupJobEvent";
        public const string ExecuteObjectIdentityCleanupJob = "ExecuteObjectIdentityCleanupJobEvent";
        public const string ExecuteFilePartitionCleanupJob = "ExecuteFilePartitionCleanupJobEvent";
        public const string ExecutorHeartbeat = "ExecutorHeartbeatEvent";

        #endregion Event name constants

        /// <summary>
        /// Must stay above Options: static field initializers run in textual order, so if Options
        /// came first, the GetMultipleScanPools entry would capture a TimeSpan of zero instead of
        /// 20 seconds.
        /// </summary>
        private static readonly TimeSpan GetMultipleScanPoolsRpcTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The collection initializer calls Add for each entry while the type initializes. A
        /// repeated key throws there and surfaces as a TypeInitializationException on the first use
        /// of any member. Queue names and routing keys are not checked for uniqueness.
        /// </summary>
        private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
        {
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
            { ImportScanInstance, GetDirectEventBusOptions("import_scan_instances_queue", ScanInstanceExchange, "import_scan_instances") },

            { WorkflowValidationScanInstance, GetDirectEventBusOptions("workflow_validation_scan_instance_queue", ScanInstanceExchange, "workflow_validation_scan_instance") },
            { WorkflowValidationScanPool, GetDirectEventBusOptions("workflow_validation_scan_pool_queue", ScanPoolExchange, "workflow_validation_scan_pool") },

            {
                ScanInstanceUpdated,
                EventBusOptions.ForFanoutCompetingConsumer(queueName: "scan_instance_updated_workflowmanager_queue", exchange: ScanInstanceUpdatedFanoutExchange)
            },

            { CreateRtpScan, GetDirectEventBusOptions("create_rtp_scan_queue", ScanExchange, "create_rtp_scan") },
            { ConfigureRtpScan, GetDirectEventBusOptions("configure_rtp_scan_queue", ScanExchange, "configure_rtp_scan", EventBusOptions.RpcLongTimeout) },
            { UpdateScan, GetDirectEventBusOptions("update_scan_queue", ScanExchange, "update_scan") },
            { DeleteScan, GetDirectEventBusOptions("delete_scan_queue", ScanExchange, "delete_scan", EventBusOptions.RpcLongTimeout) },
            { DeleteRtpScan, GetDirectEventBusOptions("delete_rtp_scan_queue", ScanExchange, "delete_rtp_scan", EventBusOptions.RpcLongTimeout) },
            { StartScan, GetDirectEventBusOptions("start_scan_queue", ScanExchange, "start_scan", EventBusOptions.RpcLongTimeout) },
            { StopScan, GetDirectEventBusOptions("stop_scan_queue", ScanExchange, "stop_scan") },
            { ScanCompleted, GetDirectEventBusOptions("scan_completed_queue", ScanExchange, "scan_completed", EventBusOptions.RpcLongTimeout) },
            { ImportScan, GetDirectEventBusOptions("import_scan_queue", ScanExchange, "import_scan", EventBusOptions.RpcLongTimeout) },


            { AddRemediation, GetDirectEventBusOptions("add_remediation_queue", WorkflowExchange, "add_remediation") },
            { UpdateRemediation, GetDirectEventBusOptions("update_remediation_queue", WorkflowExchange, "update_remediation") },
            { DeleteRemediation, GetDirectEventBusOptions("delete_remediation_queue", WorkflowExchange, "delete_remediation") },
            { GetRemediations, GetDirectEventBusOptions("get_remediations_queue", WorkflowExchange, "get_remediations") },


            { AddWorkflow, GetDirectEventBusOptions("add_workflow_queue", WorkflowExchange, "add_workflow") },
            { UpdateWorkflow, GetDirectEventBusOptions("update_workflow_queue", WorkflowExchange, "update_workflow") },
            { DeleteWorkflow, GetDirectEventBusOptions("delete_workflow_queue", WorkflowExchange, "delete_workflow") },
            { GetSingleWorkflow, GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow") },
            { GetMultipleWorkflow, GetDirectEventBusOptions("get_workflows_queue", WorkflowExchange, "get_workflows") },
            { SetDefaultWorkflow, GetDirectEventBusOptions("set_default_workflow_queue", WorkflowExchange, "set_default_workflow") },
            { ImportWorkflow, GetDirectEventBusOptions("import_workflow_queue", WorkflowExchange, "import_workflows") },
            {
                GetScanWorkflowSnapshots,
                GetDirectEventBusOptions("get_scan_workflow_snapshots_queue", WorkflowExchange, "get_scan_workflow_snapshots")
            },
            {
                GetScanWorkflowSnapshot,
                GetDirectEventBusOptions("get_scan_workflow_snapshot_queue", WorkflowExchange, "get_scan_workflow_snapshot")
            },
            {
                ImportScanWorkflowSnapshot,
                GetDirectEventBusOptions("import_scan_workflow_snapshot_queue", WorkflowExchange, "import_scan_workflow_snapshot", EventBusOptions.RpcLongTimeout)
            },
            {
                RefreshWorkflowSupportedTechnologiesEvent,
                GetDirectEventBusOptions("refresh_workflow_supported_technologies_queue", WorkflowExchange, "refresh_workflow_supported_technologies", EventBusOptions.RpcLongTimeout)
            },
            {
                RefreshAllWorkflowsSupportedTechnologiesEvent,
                GetDirectEventBusOptions("refresh_all_workflows_supported_technologies_queue", WorkflowExchange, "refresh_all_workflows_supported_technologies", EventBusOptions.RpcLongTimeout)
            },

            { StartDiscovery, GetDirectEventBusOptions("start_discovery_queue", DiscoveryExchange, "start_discovery") },
            { FolderDiscovery, GetDirectEventBusOptions("folder_discovery_queue", DiscoveryExchange, "folder_discovery") },

            {
                RequestStopScan,
                EventBusOptions.ForFanoutPublisher(
                    ScanExchangeFanout,
                    new FanoutPublisherQueueOptions()
                )
            },
            { OnDemandReprocess, GetDirectEventBusOptions("on_demand_reprocess_queue", ScanExchange, "on_demand_reprocess") },
            { OnDemandDiscoveryEvent, GetDirectEventBusOptions("on_demand_discovery_queue", DiscoveryExchange, "on_demand_discovery")  },
            { OnDemandFilteredDiscoveryEvent, GetDirectEventBusOptions("on_demand_filtered_discovery_queue", DiscoveryExchange, "on_demand_filtered_discovery")  },

            {
                AccountDbQueryEvent,
                GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query")
            },
            {
                GenerateScanStatistics,
                new EventBusOptions(
                    queueName: "generate_scan_statistics_queue",
                    exchange: StatisticsExchange,
                    exchangeType: "direct",
                    routingKey: "generate_scan_statistics",
                    queueOptions: new QueueOptions())
            },
            { TestScanInstance, GetDirectEventBusOptions("test_scan_instance_queue", ScanInstanceExchange, "test_scan_instance", EventBusOptions.RpcLongTimeout) },
            { StorageDbQuery, GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query") },
            {
                ReportGenerated,
                new EventBusOptions(
                    queueName: "report_generated_queue",
                    exchange: "to_notification",
                    exchangeType: "direct",
                    routingKey: "report_generated",
                    queueOptions: new QueueOptions())
            },
            {
                UpdateWorkflowSnapShotsRemediationsStatistics,
                GetDirectEventBusOptions(
                    queueName: "update_workflow_snapshots_remediations_statistics_queue",
                    exchange: StatisticsExchange,
                    routingKey: "update_workflow_snapshots_remediations_statistics")
            },
            {
                GenerateWorkflowSnapShotsRemediationsStatistics,
                GetDirectEventBusOptions(
                    queueName: "generate_workflow_snapshots_remediations_statistics_queue",
                    exchange: StatisticsExchange,
                    routingKey: "generate_workflow_snapshots_remediations_statistics")
            },
            {
                DeleteEmptyFolders,
                GetDirectEventBusOptions(
                    queueName: "delete_empty_folders",
                    exchange: "remediations",
                    routingKey: "delete_empty_folders")
            },
            {
                GraphSubscription,
                GetDirectEventBusOptions(
                    queueName: "graph_subscription_queue",
                    exchange: "graph_subscription",
                    routingKey: "graph_subscription",
                    timeout: EventBusOptions.RpcLongTimeout
                )
            },
             {
                GetScan,
                GetDirectEventBusOptions(
                    queueName: "get_scan_queue",
                    exchange: "scan",
                    routingKey: "get_scan"
                    )
            },

            {
                CreateScheduledScan,
                GetDirectEventBusOptions(
                    queueName: "create_scan_schedule_queue",
                    exchange: ScheduledScanExchange,
                    routingKey: "create_scheduled_scan")
            },
            {
                UpdateScheduledScan,
                GetDirectEventBusOptions(
                    queueName: "update_scan_schedule_queue",
                    exchange: WorkflowExchange,
                    routingKey: "update_scheduled_scan")
            },
            {
                DeleteScheduledScan,
                GetDirectEventBusOptions(
                    queueName: "delete_scan_schedule_queue",
                    exchange: ScheduledScanExchange,
                    routingKey: "delete_scheduled_scan")
            },
            {
                GetScheduledScanQueryDb,
                GetDirectEventBusOptions(
                    queueName: "get_scan_schedule_query_queue",
                    exchange: WorkflowExchange,
                    routingKey: "get_scan_schedule")
            },
            {
                RemoveScheduleJobFromScheduler,
                GetDirectEventBusOptions(
                    queueName: "remove_schedule_job_from_scheduler_queue",
                    exchange: "gateway_dispatcher",
                    routingKey: "remove_schedule_job_from_scheduler")
            },
            {
                ScanCompletedFanout,
                EventBusOptions.ForFanoutPublisher(ScanCompletedExchangeFanout, new FanoutPublisherQueueOptions()) 
            },
            {
                ValidateStoragePartitionEvent,
                GetDirectEventBusOptions(
                    queueName: "validate_storage_partition_queue",
                    exchange: StoragesExchange,
                    routingKey: "validate_storage_partition")
            },
            {
                StorageUpdatedEvent,
                GetDirectEventBusOptions(
                    queueName: "storage_updated_queue",
                    exchange: StoragesExchange,
                    routingKey: "storage_updated")
            },
            {
                AccountUpdatedEvent,
                GetDirectEventBusOptions(
                    queueName: "account_updated_queue",
                    exchange: StoragesExchange,
                    routingKey: "account_updated")
            },
            {
                ReEncryptAccountWorkflowSnapshotsEvent,
                GetDirectEventBusOptions(
                    queueName: "re_encrypt_account_workflow_snapshots_queue",
                    exchange: WorkflowExchange,
                    routingKey: "re_encrypt_account_workflow_snapshots")
            },
            {
                PromoteAccountWorkflowSnapshotsEvent,
                GetDirectEventBusOptions(
                    queueName: "promote_account_workflow_snapshots_queue",
                    exchange: WorkflowExchange,
                    routingKey: "promote_account_workflow_snapshots")
            },
            {
                RollbackAccountWorkflowSnapshotsEvent,
                GetDirectEventBusOptions(
                    queueName: "rollback_account_workflow_snapshots_queue",
                    exchange: WorkflowExchange,
                    routingKey: "rollback_account_workflow_snapshots")
            },
            {
                ReEncryptAccountRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "re_encrypt_account_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "re_encrypt_account_remediations")
            },
            {
                PromoteAccountRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "promote_account_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "promote_account_remediations")
            },
            {
                RollbackAccountRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "rollback_account_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "rollback_account_remediations")
            },
            {
                ReEncryptWorkflowSnapshotRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "re_encrypt_workflow_snapshot_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "re_encrypt_workflow_snapshot_remediations")
            },
            {
                PromoteWorkflowSnapshotRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "promote_workflow_snapshot_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "promote_workflow_snapshot_remediations")
            },
            {
                RollbackWorkflowSnapshotRemediationsEvent,
                GetDirectEventBusOptions(
                    queueName: "rollback_workflow_snapshot_remediations_queue",
                    exchange: WorkflowExchange,
                    routingKey: "rollback_workflow_snapshot_remediations")
            },
            {
                GetTelemetryConfig,
                // Declared non-durable, as the job dispatcher declares it; a durable declare of the same exchange is refused.
                new EventBusOptions("get_telemetry_config_queue", "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null))
            },
            {
                StatisticsAcknowledgement,
                GetDirectEventBusOptions(
                    queueName: "statistics_acknowledgement_queue",
                    exchange: StatisticsExchange,
                    routingKey: "statistics_acknowledgement")
            },
            {
                TriggerStatisticsOrchestration,
                GetDirectEventBusOptions(
                    queueName: "trigger_statistics_orchestration_queue",
                    exchange: StatisticsExchange,
                    routingKey: "trigger_statistics_orchestration")
            },
            {
                AddScheduledJob,
                GetDirectEventBusOptions(
                    queueName: "add_scheduled_job_queue",
                    exchange: GenericJobExchange,
                    routingKey: "add_scheduled_job")
            },
            {
                ScheduledJobCompletion,
                GetDirectEventBusOptions(
                    queueName: "scheduled_job_completion_queue",
                    exchange: GenericJobExchange,
                    routingKey: "scheduled_job_completion")
            },
            {
                ExecuteScanCleanupJob,
                GetDirectEventBusOptions(
                    queueName: "execute_scan_cleanup_job_queue",
                    exchange: GenericJobExchange,
                    routingKey: "execute_scan_cleanup_job")
            },
            {
                ExecuteObjectIdentityCleanupJob,
                GetDirectEventBusOptions(
                    queueName: "execute_object_identity_cleanup_job_queue",
                    exchange: GenericJobExchange,
                    routingKey: "execute_object_identity_cleanup_job")
            },
            {
                ExecuteFilePartitionCleanupJob,
                GetDirectEventBusOptions(
                    queueName: "execute_file_partition_cleanup_job_queue",
                    exchange: GenericJobExchange,
                    routingKey: "execute_file_partition_cleanup_job")
            },
            {
                ExecutorHeartbeat,
                GetDirectEventBusOptions(
                    queueName: "executor_heartbeat_queue",
                    exchange: GenericJobExchange,
                    routingKey: "executor_heartbeat")
            },
        };

        /// <summary>
        /// Standard Dictionary indexing: a key with no entry throws KeyNotFoundException and a null
        /// key throws ArgumentNullException. The telemetry reconfiguration options are not in
        /// Options and come from GetReconfigureTelemetryFanoutEventOptions instead.
        /// </summary>
        public static EventBusOptions GetOptions(string key) => Options[key];

        //direct exchange options
        internal static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey) =>
            new(
                queueName: queueName,
                exchange: exchange,
                exchangeType: "direct",
                routingKey: routingKey,
                queueOptions: new QueueOptions()
            );

        /// <summary>
        /// Differs from the internal three-argument overload only by passing rpcTimeout; both fix
        /// the exchange type to "direct" and use default QueueOptions. Being private, only entries
        /// in this class can set a custom timeout.
        /// </summary>
        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout) =>
            new(
                queueName: queueName,
                exchange: exchange,
                exchangeType: "direct",
                routingKey: routingKey,
                queueOptions: new QueueOptions(),
                rpcTimeout: timeout
            );

        /// <summary>
        /// Not cached in Options, so each call builds new subscriber options. The caller's queue
        /// name goes in as the fanout baseName on the fixed "reconfigure_telemetry_exchange", which
        /// lets different base names share one exchange.
        /// </summary>
        public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string queueName) => 
            EventBusOptions.ForFanoutSubscriber(baseName: queueName, exchange: "reconfigure_telemetry_exchange", options: new FanoutSubscriberQueueOptions());
    }
}
