/*
 * Maps event key strings to event-bus routing settings for the dispatcher's messages. Each public
 * or internal key constant is a string that callers pass to GetOptions. GetOptions looks the key
 * up in a static map that is built once, when the type is first used. Each map value names a
 * queue, an exchange, the "direct" exchange type and a routing key, and some values also carry a
 * timeout. Private constants name the exchanges that related entries share. GetExecuteJobOptions
 * is the one method that works outside the map: it builds settings on each call, on the
 * generic_job exchange, from a queue name the caller supplies.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdcs.job.dispatcher
{
    /// <summary>
    /// Holds no mutable state: the map below is filled once during type initialization and
    /// afterwards is only read, through GetOptions.
    /// </summary>
    internal static class JobDispatcherEvents
    {
        #region Properties

        /// <summary>
        /// Used by the delete_scan, delete_rtp_scan, start_scan and scan_completed entries; each of
        /// those four is built with EventBusOptions.RpcLongTimeout rather than with the overload
        /// that takes no timeout.
        /// </summary>
        private const string ScanExchange = "scan";
        /// <summary>
        /// Only StorageDbQueryEvent refers to this constant; the on-demand autodiscovery entry and
        /// the account re-encrypt, promote and rollback entries spell out the same "storages"
        /// string, so changing the value here leaves those four on "storages".
        /// </summary>
        private const string StoragesExchange = "storages";
        /// <summary>
        /// Carries the external-processing readiness entry, the SMTP and notification config
        /// lookups, and the promote and rollback steps for SMTP and RabbitMQ headers; the matching
        /// re-encrypt steps go to re_encrypt_commands instead.
        /// </summary>
        private const string NotificationsExchange = "notifications";
        /// <summary>
        /// Public, unlike the other exchange names, so other code in the assembly can name it; the
        /// three logging entries at the end of the map build their options with the constructor
        /// directly, in the same shape the helper produces.
        /// </summary>
        public const string GatewayLogging = "gateway_logging";
        /// <summary>
        /// Used by the four scan-instance entries (get, add, update, delete), none of which passes
        /// a timeout.
        /// </summary>
        private const string ScanInstanceExchange = "scan_instance";
        /// <summary>
        /// Used by the four scan-pool entries; only the get entry passes a timeout,
        /// GetMultipleScanPoolsRpcTimeout.
        /// </summary>
        private const string ScanPoolExchange = "scan_pool";
        /// <summary>
        /// Used by the account query and account autodiscovery entries; the account re-encrypt,
        /// promote and rollback steps go to "storages" instead.
        /// </summary>
        private const string AccountsExchange = "accounts";
        /// <summary>
        /// Carries the most entries: workflow get, add, update and delete, the supported-technology
        /// refresh, scan workflow snapshots, the scan schedule query and update, and the three
        /// re-encryption steps for account workflow snapshots, account remediations and workflow
        /// snapshot remediations; of these, only the scheduled-scan update passes RpcLongTimeout.
        /// </summary>
        private const string WorkflowExchange = "workflow";
        /// <summary>
        /// Carries refresh-token deletion, the two user lookups, and the promote and rollback steps
        /// for API keys, tokens and SSO; the re-encrypt steps for those three go to
        /// re_encrypt_commands.
        /// </summary>
        private const string UserExchange = "user";
        /// <summary>
        /// Its value is the bare member name, "RetrieveLogs", with no suffix, and so are the two
        /// logger keys below; GetOptions matches on this string value, not on the field name.
        /// </summary>
        public const string RetrieveLogs = nameof(RetrieveLogs);
        public const string ModifyExternalLogger = nameof(ModifyExternalLogger);
        public const string RetrieveExternalLoggers = nameof(RetrieveExternalLoggers);
        /// <summary>
        /// nameof(GetUsers) + "Event" gives "GetUsersEvent"; renaming the field changes the key
        /// string itself, because nameof follows the new name.
        /// </summary>
        internal const string GetUsers = nameof(GetUsers) + "Event";
        internal const string GetUserQuery = nameof(GetUserQuery) + "Event";
        /// <summary>
        /// Gives "DeleteRefreshTokenRpcEvent", the only key here with the "RpcEvent" suffix; its
        /// queue and routing key use the plural "refresh_tokens".
        /// </summary>
        internal const string DeleteRefreshToken = nameof(DeleteRefreshToken) + "RpcEvent";

        /// <summary>
        /// Used by the add, update and delete vpack storage entries.
        /// </summary>
        private const string VPackStorageExchange = "vpack_storage";
        /// <summary>
        /// This exchange and the next two each carry exactly one entry: the vpack retention,
        /// notifications and SMTP updates, in that order.
        /// </summary>
        private const string VPackRetentionExchange = "vpack_retention";
        private const string VPackNotificationsExchange = "vpack_notifications";
        private const string VPackSmtpExchange = "vpack_smtp";

        /// <summary>
        /// Routed on gateway_dispatcher with routing key license_validation, not on the license
        /// exchange.
        /// </summary>
        public const string LicenseValidation = nameof(LicenseValidation);

        /// <summary>
        /// This key and the next are built with the EventBusOptions constructor directly rather
        /// than through GetDirectEventBusOptions, but with the arguments the helper would pass: the
        /// direct type, a new QueueOptions and no timeout.
        /// </summary>
        public const string ScheduleJobToScheduler = nameof(ScheduleJobToScheduler);
        public const string RemoveScheduleJobFromScheduler = nameof(RemoveScheduleJobFromScheduler);
        /// <summary>
        /// Value "GetScheduledScanQueryDbEvent"; its queue get_scan_schedule_query_queue and its
        /// routing key get_scan_schedule do not follow the key name, so match it to a queue by
        /// those strings, not by the key.
        /// </summary>
        public const string GetScheduledScanQueryDb = nameof(GetScheduledScanQueryDb) + "Event";
        /// <summary>
        /// Uses RpcLongTimeout; its queue reads update_scan_schedule while its routing key reads
        /// update_scheduled_scan.
        /// </summary>
        internal const string UpdateScheduledScan = nameof(UpdateScheduledScan) + "Event";

        /// <summary>
        /// This key, DeleteRtpScan, StartScan and DiscoveryCompleted carry no suffix, while
        /// ScanCompleted and GenerateScanStatistics end in "Event"; the key strings have to be used
        /// exactly as built.
        /// </summary>
        public const string DeleteScan = nameof(DeleteScan);
        public const string DeleteRtpScan = nameof(DeleteRtpScan);
        public const string StartScan = nameof(StartScan);
        /// <summary>
        /// Gives "ScanCompletedEvent"; it is routed on the scan exchange with RpcLongTimeout, like
        /// the three scan commands above it.
        /// </summary>
        public const string ScanCompleted = nameof(ScanCompleted) + "Event";
        /// <summary>
        /// Its map entry names the "discovery" exchange as a literal; this class defines no
        /// constant for that exchange.
        /// </summary>
        public const string DiscoveryCompleted = nameof(DiscoveryCompleted);
        /// <summary>
        /// Goes to the statistics exchange with routing key generate_scan_statistics and no timeout
        /// argument.
        /// </summary>
        public const string GenerateScanStatistics = nameof(GenerateScanStatistics) + "Event";

        /// <summary>
        /// A literal: nameof(GetMultipleScanInstances) + "Event" would give
        /// "GetMultipleScanInstancesEvent", which is one letter off from this key.
        /// </summary>
        public const string GetMultipleScanInstances = "GetMultipleScanInstanceEvent";
        public const string AddScanInstance = nameof(AddScanInstance) + "Event";
        public const string UpdateScanInstance = nameof(UpdateScanInstance) + "Event";
        public const string DeleteScanInstance = nameof(DeleteScanInstance) + "Event";

        /// <summary>
        /// The key "GetMultipleScanPoolsEvent" differs from the field name; its entry is the only
        /// one given GetMultipleScanPoolsRpcTimeout (20 seconds).
        /// </summary>
        public const string GetScanPools = "GetMultipleScanPoolsEvent";
        public const string AddScanPool = nameof(AddScanPool) + "Event";
        public const string UpdateScanPool = nameof(UpdateScanPool) + "Event";
        public const string DeleteScanPool = nameof(DeleteScanPool) + "Event";

        /// <summary>
        /// The key "GetMultipleWorkflowEvent" also differs from the field name, and its routing key
        /// is get_workflows.
        /// </summary>
        public const string GetWorkflows = "GetMultipleWorkflowEvent";
        public const string AddWorkflow = nameof(AddWorkflow) + "Event";
        public const string UpdateWorkflow = nameof(UpdateWorkflow) + "Event";
        public const string DeleteWorkflow = nameof(DeleteWorkflow) + "Event";
        /// <summary>
        /// Queue get_workflow_queue and routing key get_workflow, while the list entry above uses
        /// get_workflows; the two differ by one letter.
        /// </summary>
        public const string GetSingleWorkflow = nameof(GetSingleWorkflow) + "Event";
        public const string RefreshAllWorkflowsSupportedTechnologies = nameof(RefreshAllWorkflowsSupportedTechnologies) + "Event";

        public const string AccountDbQuery = nameof(AccountDbQuery) + "Event";
        public const string StartAccountAutodiscovery = nameof(StartAccountAutodiscovery) + "Event";

        public const string AddVPackStorage = nameof(AddVPackStorage) + "Event";
        public const string UpdateVPackStorage = nameof(UpdateVPackStorage) + "Event";
        public const string DeleteVPackStorage = nameof(DeleteVPackStorage) + "Event";

        /// <summary>
        /// Appends "FromScanEvent" to give "GetScanWorkflowSnapshotsFromScanEvent", the only key
        /// built with that suffix; it is routed on the workflow exchange, not the scan exchange.
        /// </summary>
        public const string GetScanWorkflowSnapshots = nameof(GetScanWorkflowSnapshots) + "FromScanEvent";

        /// <summary>
        /// This key and the Generate key below go to the statistics exchange; their routing keys
        /// spell "snapshots" in lower case, while the key strings keep "SnapShots".
        /// </summary>
        public const string UpdateWorkflowSnapShotsRemediationsStatistics = nameof(UpdateWorkflowSnapShotsRemediationsStatistics) + "Event";
        public const string GenerateWorkflowSnapShotsRemediationsStatistics = nameof(GenerateWorkflowSnapShotsRemediationsStatistics) + "Event";

        public const string UpdateVPackRetention = nameof(UpdateVPackRetention) + "Event";
        public const string UpdateVPackNotifications = nameof(UpdateVPackNotifications) + "Event";
        public const string UpdateVPackSmtp = nameof(UpdateVPackSmtp) + "Event";

        /// <summary>
        /// Its entry uses the "remediations" exchange as a literal, and its queue name,
        /// delete_empty_folders, equals its routing key, without the _queue ending most queues here
        /// have.
        /// </summary>
        public const string DeleteEmptyFolders = nameof(DeleteEmptyFolders) + "Event";
        /// <summary>
        /// Gives "GraphSubscriptionEvent"; its exchange and routing key are both
        /// graph_subscription, its queue is graph_subscription_queue, and it uses RpcLongTimeout.
        /// </summary>
        public const string GraphSubscription = nameof(GraphSubscription) + "Event";
        /// <summary>
        /// The field name already ends in "Event", so nameof is used with no suffix and the value
        /// is "StorageDbQueryEvent".
        /// </summary>
        public const string StorageDbQueryEvent = nameof(StorageDbQueryEvent);

        internal const string GetSmtpConfig = nameof(GetSmtpConfig) + "Event";
        /// <summary>
        /// A literal with the singular "Notification", so nameof(GetNotificationsConfig) + "Event"
        /// would not match it; its routing key is get_notification_config.
        /// </summary>
        internal const string GetNotificationsConfig = "GetNotificationConfigEvent";

        /// <summary>
        /// Used by the license promote and rollback entries; the deployment-id entry writes
        /// "license" as a literal, and the license re-encrypt step goes to re_encrypt_commands.
        /// </summary>
        private const string LicenseExchange = "license";
        /// <summary>
        /// Receives the re-encrypt step for API keys, tokens, SMTP, RabbitMQ headers, license and
        /// SSO; their routing keys are bare nouns such as "api_keys" or "sso", while the queue
        /// names add the re_encrypt_ prefix and the _queue ending.
        /// </summary>
        private const string ReEncryptCommandsExchange = "re_encrypt_commands";
        /// <summary>
        /// Used by license validation and the two scheduler entries; the begin re-encryption entry
        /// writes "gateway_dispatcher" as a literal, so that entry does not follow a change to this
        /// constant.
        /// </summary>
        private const string GatewayDispatcherExchange = "gateway_dispatcher";

        /// <summary>
        /// Routed on the "storages" literal, with a queue name that has no _queue ending and is the
        /// same as its routing key.
        /// </summary>
        public const string StartAutodiscoveryJobOnDemand = nameof(StartAutodiscoveryJobOnDemand) + "Event";

        public const string BeginReEncryption = nameof(BeginReEncryption) + "Event";
        /// <summary>
        /// Its entry uses an "encryption_acknowledged" exchange that has no constant in this class.
        /// </summary>
        public const string DataReEncryptionAcknowledged = nameof(DataReEncryptionAcknowledged) + "Event";
        /// <summary>
        /// The field names in this account group already end in "Event", so nameof alone yields
        /// each key; all three are routed on "storages", unlike the API key, token, SMTP, RabbitMQ
        /// header, license and SSO re-encrypt steps.
        /// </summary>
        public const string ReEncryptAccountsEvent = nameof(ReEncryptAccountsEvent);
        public const string PromoteAccountsEvent = nameof(PromoteAccountsEvent);
        public const string RollbackAccountsEvent = nameof(RollbackAccountsEvent);

        /// <summary>
        /// From here through the SSO keys, each resource has a re-encrypt, a promote and a rollback
        /// key: the re-encrypt key goes to re_encrypt_commands, and the promote and rollback keys
        /// go to the exchange given for that resource in the map.
        /// </summary>
        public const string ReEncryptApiKeys = nameof(ReEncryptApiKeys) + "Event";
        public const string PromoteApiKeys = nameof(PromoteApiKeys) + "Event";
        public const string RollbackApiKeys = nameof(RollbackApiKeys) + "Event";

        public const string ReEncryptTokens = nameof(ReEncryptTokens) + "Event";
        public const string PromoteTokens = nameof(PromoteTokens) + "Event";
        public const string RollbackTokens = nameof(RollbackTokens) + "Event";

        public const string ReEncryptSmtp = nameof(ReEncryptSmtp) + "Event";
        public const string PromoteSmtp = nameof(PromoteSmtp) + "Event";
        public const string RollbackSmtp = nameof(RollbackSmtp) + "Event";

        /// <summary>
        /// The queue and routing key write the name as one word, rabbitmqheaders, as in
        /// re_encrypt_rabbitmqheaders_queue.
        /// </summary>
        public const string ReEncryptRabbitMQHeaders = nameof(ReEncryptRabbitMQHeaders) + "Event";
        public const string PromoteRabbitMQHeaders = nameof(PromoteRabbitMQHeaders) + "Event";
        public const string RollbackRabbitMQHeaders = nameof(RollbackRabbitMQHeaders) + "Event";

        public const string ReEncryptLicense = nameof(ReEncryptLicense) + "Event";
        public const string PromoteLicense = nameof(PromoteLicense) + "Event";
        public const string RollbackLicense = nameof(RollbackLicense) + "Event";

        public const string ReEncryptSso = nameof(ReEncryptSso) + "Event";
        public const string PromoteSso = nameof(PromoteSso) + "Event";
        public const string RollbackSso = nameof(RollbackSso) + "Event";

        /// <summary>
        /// This group and the two groups below keep all three steps on the workflow exchange, and
        /// each routing key equals its queue name without _queue.
        /// </summary>
        public const string ReEncryptAccountWorkflowSnapshotsEvent = nameof(ReEncryptAccountWorkflowSnapshotsEvent);
        public const string PromoteAccountWorkflowSnapshotsEvent = nameof(PromoteAccountWorkflowSnapshotsEvent);
        public const string RollbackAccountWorkflowSnapshotsEvent = nameof(RollbackAccountWorkflowSnapshotsEvent);

        public const string ReEncryptAccountRemediationsEvent = nameof(ReEncryptAccountRemediationsEvent);
        public const string PromoteAccountRemediationsEvent = nameof(PromoteAccountRemediationsEvent);
        public const string RollbackAccountRemediationsEvent = nameof(RollbackAccountRemediationsEvent);

        public const string ReEncryptWorkflowSnapshotRemediationsEvent = nameof(ReEncryptWorkflowSnapshotRemediationsEvent);
        public const string PromoteWorkflowSnapshotRemediationsEvent = nameof(PromoteWorkflowSnapshotRemediationsEvent);
        public const string RollbackWorkflowSnapshotRemediationsEvent = nameof(RollbackWorkflowSnapshotRemediationsEvent);

        /// <summary>
        /// Has no suffix; it is routed on a "dispatcher_logging" exchange written as a literal,
        /// separate from gateway_logging.
        /// </summary>
        public const string CleanupLogs = nameof(CleanupLogs);
        /// <summary>
        /// Its queue get_deploymentid_queue and its routing key get_deployment_id differ in their
        /// underscores.
        /// </summary>
        public const string GetDeploymentId = nameof(GetDeploymentId) + "Event";

        /// <summary>
        ///     "generic_job" exchange
        /// </summary>
        private const string GenericJobExchange = "generic_job";

        /// <summary>
        /// This key, ScheduledJobCompletion and the executor heartbeat all use generic_job with
        /// fixed queues; per-run queues on that exchange come from GetExecuteJobOptions instead.
        /// </summary>
        public const string AddScheduledJob = nameof(AddScheduledJob) + "Event";
        public const string ScheduledJobCompletion = nameof(ScheduledJobCompletion) + "Event";

        /// <summary>
        ///     Executor heartbeat event (routing_key = "executor_heartbeat").
        /// </summary>
        public const string ExecutorHeartbeat = nameof(ExecutorHeartbeat) + "Event";

        /// <summary>
        /// Routed on the "statistics" literal, which equals StatisticsExchange below; changing that
        /// constant would not move this entry.
        /// </summary>
        public const string StatisticsAcknowledgement = nameof(StatisticsAcknowledgement) + "Event";
        /// <summary>
        /// Goes to the notifications exchange with routing key scan_ready_for_processing, which is
        /// shorter than its queue name.
        /// </summary>
        public const string ScanReadyForExternalProcessing = nameof(ScanReadyForExternalProcessing) + "Event";
        /// <summary>
        /// Declared after the keys that use it; as a const its value is fixed at compile time, so
        /// its position does not matter, unlike the static readonly timeout below.
        /// </summary>
        private const string StatisticsExchange = "statistics";

        /// <summary>
        /// Six characters long; GetExecuteJobOptions strips exactly this many characters from the
        /// callback queue name to get the routing key.
        /// </summary>
        private const string QueueSuffix = "_queue";

        #endregion Properties

        /// <summary>
        /// A plain indexer lookup with no fallback: an unknown key throws KeyNotFoundException and
        /// a null key throws ArgumentNullException. The dictionary uses the default string
        /// comparer, so matching is ordinal and case-sensitive, and "getusersevent" does not find
        /// "GetUsersEvent".
        /// </summary>
        public static EventBusOptions GetOptions(string key)
        {
            return Options[key];
        }

        /// <summary>
        ///     Per-run options for generic job execution.
        /// </summary>
        /// <param name="callbackQueue">The callback queue name; it must end with "_queue".</param>
        public static EventBusOptions GetExecuteJobOptions(string callbackQueue)
        {
            // The check is ordinal and case-sensitive, so "jobs_QUEUE" fails it; a null name
            // throws NullReferenceException from EndsWith, not ArgumentException.
            if (!callbackQueue.EndsWith("_queue", StringComparison.Ordinal))
            {
                // Thrown before any options are built, and the message quotes the name that was
                // received.
                throw new ArgumentException($"Callback queue name must end with '{QueueSuffix}', got: '{callbackQueue}'", nameof(callbackQueue));
            }

            // Ties the routing key to the queue name: "exec_42_queue" (13 characters) loses its
            // last 6 characters and gives routing key "exec_42" on generic_job, with no timeout.
            // Each call builds new settings and adds nothing to Options, so GetOptions cannot find
            // them.
            return GetDirectEventBusOptions(queueName: callbackQueue, exchange: GenericJobExchange,
                 routingKey: callbackQueue[..^QueueSuffix.Length]);
        }

        /// <summary>
        /// Fills in the "direct" exchange type and a new QueueOptions for each entry built through
        /// it.
        /// </summary>
        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
        {
            return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions());
        }

        /// <summary>
        /// The same as the overload above plus an explicit timeout; it is used for the
        /// RpcLongTimeout entries and for the 20-second scan-pool lookup.
        /// </summary>
        private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan timeout)
        {
            return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions(), timeout);
        }

        /// <summary>
        /// Must stay declared above Options: static readonly fields are initialized in textual
        /// order, so if it were moved below, it would still be TimeSpan.Zero when the map is built.
        /// </summary>
        private static readonly TimeSpan GetMultipleScanPoolsRpcTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Built with a collection initializer, which calls Add for each entry, so a repeated key
        /// string throws during type initialization and the first access to the class then fails
        /// with TypeInitializationException. Several entries spell exchange names as literals
        /// ("discovery", "remediations", "graph_subscription", "encryption_acknowledged",
        /// "dispatcher_logging"), and some literals equal constants above ("storages", "license",
        /// "statistics", "gateway_dispatcher"); editing a constant does not change those entries.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, EventBusOptions> Options = new()
        {
            { DeleteRefreshToken, GetDirectEventBusOptions("delete_refresh_tokens_queue", UserExchange, "delete_refresh_tokens") },
            { LicenseValidation, GetDirectEventBusOptions("license_validation_queue", GatewayDispatcherExchange, "license_validation") },

            { DeleteScan, GetDirectEventBusOptions("delete_scan_queue", ScanExchange, "delete_scan", EventBusOptions.RpcLongTimeout) },
            { DeleteRtpScan, GetDirectEventBusOptions("delete_rtp_scan_queue", ScanExchange, "delete_rtp_scan", EventBusOptions.RpcLongTimeout) },
            { StartScan, GetDirectEventBusOptions("start_scan_queue", ScanExchange, "start_scan", EventBusOptions.RpcLongTimeout) },
            { DiscoveryCompleted, GetDirectEventBusOptions("discovery_completed_queue", "discovery", "discovery_completed") },
            { GenerateScanStatistics, GetDirectEventBusOptions("generate_scan_statistics_queue", StatisticsExchange, "generate_scan_statistics") },
            { ScanCompleted, GetDirectEventBusOptions("scan_completed_queue", ScanExchange, "scan_completed", EventBusOptions.RpcLongTimeout) },
            { ScanReadyForExternalProcessing, GetDirectEventBusOptions("scan_ready_for_external_processing_queue", NotificationsExchange, "scan_ready_for_processing") },

            { ScheduleJobToScheduler, new EventBusOptions(queueName: "schedule_job_to_scheduler_queue", GatewayDispatcherExchange, "direct", "schedule_job_to_scheduler", new QueueOptions()) },
            { RemoveScheduleJobFromScheduler,  new EventBusOptions(queueName: "remove_schedule_job_from_scheduler_queue", GatewayDispatcherExchange, "direct", "remove_schedule_job_from_scheduler", new QueueOptions()) },

            { GetMultipleScanInstances, GetDirectEventBusOptions("get_scan_instances_queue", ScanInstanceExchange, "get_scan_instances") },
            { AddScanInstance, GetDirectEventBusOptions("add_scan_instance_queue", ScanInstanceExchange, "add_scan_instance") },
            { UpdateScanInstance, GetDirectEventBusOptions("update_scan_instance_queue", ScanInstanceExchange, "update_scan_instance") },
            { DeleteScanInstance, GetDirectEventBusOptions("delete_scan_instance_queue", ScanInstanceExchange, "delete_scan_instance") },

            { GetScanPools, GetDirectEventBusOptions("get_scan_pools_queue", ScanPoolExchange, "get_scan_pools", GetMultipleScanPoolsRpcTimeout) },
            { AddScanPool, GetDirectEventBusOptions("add_scan_pool_queue", ScanPoolExchange, "add_scan_pool") },
            { UpdateScanPool, GetDirectEventBusOptions("update_scan_pool_queue", ScanPoolExchange, "update_scan_pool") },
            { DeleteScanPool, GetDirectEventBusOptions("delete_scan_pool_queue", ScanPoolExchange, "delete_scan_pool") },

            { GetWorkflows, GetDirectEventBusOptions("get_workflows_queue", WorkflowExchange, "get_workflows") },
            { AddWorkflow, GetDirectEventBusOptions("add_workflow_queue", WorkflowExchange, "add_workflow") },
            { UpdateWorkflow, GetDirectEventBusOptions("update_workflow_queue", WorkflowExchange, "update_workflow") },
            { DeleteWorkflow, GetDirectEventBusOptions("delete_workflow_queue", WorkflowExchange, "delete_workflow") },
            { GetSingleWorkflow, GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow") },
            { RefreshAllWorkflowsSupportedTechnologies, GetDirectEventBusOptions("refresh_all_workflows_supported_technologies_queue", WorkflowExchange, "refresh_all_workflows_supported_technologies")},

            { AccountDbQuery, GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query") },
            { StartAccountAutodiscovery, GetDirectEventBusOptions("start_account_autodiscovery_queue", AccountsExchange, "start_account_autodiscovery") },

            { AddVPackStorage, GetDirectEventBusOptions("add_vpack_storage_queue", VPackStorageExchange, "add_vpack_storage") },
            { UpdateVPackStorage, GetDirectEventBusOptions("update_vpack_storage_queue", VPackStorageExchange, "update_vpack_storage") },
            { DeleteVPackStorage, GetDirectEventBusOptions("delete_vpack_storage_queue", VPackStorageExchange, "delete_vpack_storage") },

            { GetScanWorkflowSnapshots, GetDirectEventBusOptions("get_scan_workflow_snapshots_queue", WorkflowExchange, "get_scan_workflow_snapshots") },
            { UpdateWorkflowSnapShotsRemediationsStatistics, GetDirectEventBusOptions("update_workflow_snapshots_remediations_statistics_queue", StatisticsExchange, "update_workflow_snapshots_remediations_statistics") },
            { GenerateWorkflowSnapShotsRemediationsStatistics, GetDirectEventBusOptions("generate_workflow_snapshots_remediations_statistics_queue", StatisticsExchange, "generate_workflow_snapshots_remediations_statistics") },


            { DeleteEmptyFolders, GetDirectEventBusOptions("delete_empty_folders", "remediations", "delete_empty_folders") },

            { UpdateVPackRetention, GetDirectEventBusOptions("update_vpack_retention_queue", VPackRetentionExchange, "update_vpack_retention") },
            { UpdateVPackNotifications, GetDirectEventBusOptions("update_vpack_notifications_queue", VPackNotificationsExchange, "update_vpack_notifications") },
            { UpdateVPackSmtp, GetDirectEventBusOptions("update_vpack_smtp_queue", VPackSmtpExchange, "update_vpack_smtp") },

            { StorageDbQueryEvent, GetDirectEventBusOptions("storage_db_query_queue", StoragesExchange, "storage_db_query") },

            { GetUsers, GetDirectEventBusOptions("get_users_queue", UserExchange, "get_users") },
            { GetUserQuery, GetDirectEventBusOptions("get_user_query_queue", UserExchange, "get_user_query") },

            { GetSmtpConfig, GetDirectEventBusOptions("get_smtp_config_queue", NotificationsExchange, "get_smtp_config") },
            { GetNotificationsConfig, GetDirectEventBusOptions("get_notifications_config_queue", NotificationsExchange, "get_notification_config") },

            { GetScheduledScanQueryDb, GetDirectEventBusOptions("get_scan_schedule_query_queue", WorkflowExchange, "get_scan_schedule") },
            { UpdateScheduledScan, GetDirectEventBusOptions("update_scan_schedule_queue", WorkflowExchange, "update_scheduled_scan", EventBusOptions.RpcLongTimeout) },

            { GraphSubscription, GetDirectEventBusOptions("graph_subscription_queue", "graph_subscription", "graph_subscription", EventBusOptions.RpcLongTimeout) },

            { BeginReEncryption, GetDirectEventBusOptions("begin_re_encryption_queue", "gateway_dispatcher", "begin_re_encryption") },
            { DataReEncryptionAcknowledged, GetDirectEventBusOptions("data_re_encryption_acknowledged_queue", "encryption_acknowledged", "data_re_encryption_acknowledged") },

            { StartAutodiscoveryJobOnDemand, GetDirectEventBusOptions("start_autodiscovery_job_on_demand", "storages", "start_autodiscovery_job_on_demand") },

            { ReEncryptAccountsEvent, GetDirectEventBusOptions("re_encrypt_accounts_queue", "storages", "re_encrypt_accounts" ) },
            { PromoteAccountsEvent, GetDirectEventBusOptions("promote_accounts_queue", "storages", "promote_accounts" ) },
            { RollbackAccountsEvent, GetDirectEventBusOptions("rollback_accounts_queue", "storages", "rollback_accounts" ) },
            { ReEncryptApiKeys, GetDirectEventBusOptions("re_encrypt_api_keys_queue", ReEncryptCommandsExchange, "api_keys" ) },
            { PromoteApiKeys, GetDirectEventBusOptions("promote_api_keys_queue", UserExchange, "promote_api_keys" ) },
            { RollbackApiKeys, GetDirectEventBusOptions("rollback_api_keys_queue", UserExchange, "rollback_api_keys" ) },
            { ReEncryptTokens, GetDirectEventBusOptions("re_encrypt_tokens_queue", ReEncryptCommandsExchange, "tokens" ) },
            { PromoteTokens, GetDirectEventBusOptions("promote_tokens_queue", UserExchange, "promote_tokens" ) },
            { RollbackTokens, GetDirectEventBusOptions("rollback_tokens_queue", UserExchange, "rollback_tokens" ) },
            { ReEncryptSmtp, GetDirectEventBusOptions("re_encrypt_smtp_queue", ReEncryptCommandsExchange, "smtp" ) },
            { PromoteSmtp, GetDirectEventBusOptions("promote_smtp_queue", NotificationsExchange, "promote_smtp" ) },
            { RollbackSmtp, GetDirectEventBusOptions("rollback_smtp_queue", NotificationsExchange, "rollback_smtp" ) },
            { ReEncryptRabbitMQHeaders, GetDirectEventBusOptions("re_encrypt_rabbitmqheaders_queue", ReEncryptCommandsExchange, "rabbitmqheaders" ) },
            { PromoteRabbitMQHeaders, GetDirectEventBusOptions("promote_rabbitmqheaders_queue", NotificationsExchange, "promote_rabbitmqheaders" ) },
            { RollbackRabbitMQHeaders, GetDirectEventBusOptions("rollback_rabbitmqheaders_queue", NotificationsExchange, "rollback_rabbitmqheaders" ) },
            { ReEncryptLicense, GetDirectEventBusOptions("re_encrypt_license_queue", ReEncryptCommandsExchange, "license" ) },
            { PromoteLicense, GetDirectEventBusOptions("promote_license_queue", LicenseExchange, "promote_license" ) },
            { RollbackLicense, GetDirectEventBusOptions("rollback_license_queue", LicenseExchange, "rollback_license" ) },
            { ReEncryptSso, GetDirectEventBusOptions("re_encrypt_sso_queue", ReEncryptCommandsExchange, "sso" ) },
            { PromoteSso, GetDirectEventBusOptions("promote_sso_queue", UserExchange, "promote_sso" ) },
            { RollbackSso, GetDirectEventBusOptions("rollback_sso_queue", UserExchange, "rollback_sso" ) },

            { ReEncryptAccountWorkflowSnapshotsEvent, GetDirectEventBusOptions("re_encrypt_account_workflow_snapshots_queue", WorkflowExchange, "re_encrypt_account_workflow_snapshots")},
            { PromoteAccountWorkflowSnapshotsEvent, GetDirectEventBusOptions("promote_account_workflow_snapshots_queue", WorkflowExchange, "promote_account_workflow_snapshots")},
            { RollbackAccountWorkflowSnapshotsEvent, GetDirectEventBusOptions("rollback_account_workflow_snapshots_queue", WorkflowExchange, "rollback_account_workflow_snapshots") },

            { ReEncryptAccountRemediationsEvent, GetDirectEventBusOptions("re_encrypt_account_remediations_queue", WorkflowExchange, "re_encrypt_account_remediations") },
            { PromoteAccountRemediationsEvent, GetDirectEventBusOptions("promote_account_remediations_queue", WorkflowExchange, "promote_account_remediations") },
            { RollbackAccountRemediationsEvent, GetDirectEventBusOptions("rollback_account_remediations_queue", WorkflowExchange, "rollback_account_remediations") },

            { ReEncryptWorkflowSnapshotRemediationsEvent, GetDirectEventBusOptions("re_encrypt_workflow_snapshot_remediations_queue", WorkflowExchange, "re_encrypt_workflow_snapshot_remediations") },
            { PromoteWorkflowSnapshotRemediationsEvent, GetDirectEventBusOptions("promote_workflow_snapshot_remediations_queue", WorkflowExchange, "promote_workflow_snapshot_remediations") },
            { RollbackWorkflowSnapshotRemediationsEvent, GetDirectEventBusOptions("rollback_workflow_snapshot_remediations_queue", WorkflowExchange, "rollback_workflow_snapshot_remediations") },

            { CleanupLogs, GetDirectEventBusOptions("cleanup_logs_queue", "dispatcher_logging", "cleanup_logs") },

            { GetDeploymentId, GetDirectEventBusOptions("get_deploymentid_queue", "license", "get_deployment_id") },

            { StatisticsAcknowledgement, GetDirectEventBusOptions("statistics_acknowledgement_queue", "statistics", "statistics_acknowledgement") },

            { AddScheduledJob, GetDirectEventBusOptions("add_scheduled_job_queue", GenericJobExchange, "add_scheduled_job") },
            { ScheduledJobCompletion, GetDirectEventBusOptions("scheduled_job_completion_queue", GenericJobExchange, "scheduled_job_completion") },
            { ExecutorHeartbeat, GetDirectEventBusOptions("executor_heartbeat_queue", GenericJobExchange, "executor_heartbeat") },

            //Logging and License(already created above)
            { RetrieveLogs, new EventBusOptions(queueName: "retrieve_logs_queue",  GatewayLogging, "direct", "retrieve_logs", new QueueOptions())},
            { ModifyExternalLogger, new EventBusOptions(queueName: "modify_external_logger_queue",  GatewayLogging, "direct", "modify_external_logger", new QueueOptions()) },
            { RetrieveExternalLoggers, new EventBusOptions(queueName: "retrieve_external_loggers_queue",  GatewayLogging, "direct", "retrieve_external_loggers", new QueueOptions())}
        };
    }
}
