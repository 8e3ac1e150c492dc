/*
 * Maps each event name constant to the EventBusOptions that give its queue, exchange, exchange
 * type and routing key, and builds options for per-group fanout subscriptions. Callers pass a
 * constant to GetOptions, and the string value, not the field name, is the lookup key. The static
 * initializer builds the map once, and afterwards it is only read, through GetOptions. The two
 * fanout methods never touch the map; they build a fresh options object on each call.
 */
using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    public static class Events
    {
        /// <summary>
        /// The value has an Event suffix that the field name lacks. Lookup is ordinal and
        /// case-sensitive, so a caller passing a literal instead of the constant must match the
        /// value exactly.
        /// </summary>
        public const string ScanCompleted = "ScanCompletedEvent";
        /// <summary>
        /// AddNewScanSchedule and RemoveScansFromScheduler share the gateway_dispatcher exchange.
        /// ScanCompleted, just above, goes out on dispatcher_notification instead.
        /// </summary>
        public const string AddNewScanSchedule = "AddNewScanSchedule";
        public const string RemoveScansFromScheduler = "RemoveScansFromScheduler";

        /// <summary>
        /// NewUser, UpdatedUser, RequestResetPassword, ResetPasswordCompleted and
        /// TestSmtpConnection share the gateway_notification exchange. For example, a NewUser
        /// message published there with key new_user reaches only new_user_queue.
        /// </summary>
        public const string NewUser = "NewUser";
        public const string UpdatedUser = "UpdatedUser";
        /// <summary>
        /// StorageAdded, StorageDeleted and VerifySecurityChecklist, and the two activation events
        /// below, all share the gateway_security_checklist exchange.
        /// </summary>
        public const string StorageAdded = "StorageAdded";
        public const string StorageDeleted = "StorageDeleted";
        public const string VerifySecurityChecklist = "VerifySecurityChecklist";
        public const string RequestResetPassword = "RequestResetPassword";
        public const string ResetPasswordCompleted = "ResetPasswordCompleted";

        public const string UpdateSecurityChecklistActivation = "UpdateSecurityChecklistActivation";
        public const string EnableAllSecurityChecklistItems = "EnableAllSecurityChecklistItems";

        /// <summary>
        /// AddLog alone uses an exchange named after itself. RetrieveLogs and both external logger
        /// events share gateway_logging, while CleanupLogs uses dispatcher_logging.
        /// </summary>
        public const string AddLog = "AddLog";
        public const string RetrieveLogs = "RetrieveLogs";
        public const string CleanupLogs = "CleanupLogs";

        public const string ModifyExternalLogger = "ModifyExternalLogger";
        public const string RetrieveExternalLoggers = "RetrieveExternalLoggers";

        /// <summary>
        /// RequestRevertEncryptedObject and ShutDownRemediationsService share the
        /// gateway_remediations exchange.
        /// </summary>
        public const string RequestRevertEncryptedObject = "RequestRevertEncryptedObjectEvent";
        public const string TestSmtpConnection = "TestSmtpConnection";

        /// <summary>
        /// ComputeChartDataApi and LicenseDataApi share dispatcher_gateway and are told apart only
        /// by routing key.
        /// </summary>
        public const string RevertEncryptedObjectCompletedApi = "RevertEncryptedObjectCompletedApiEvent";
        public const string ComputeChartDataApi = "ComputeChartDataApiEvent";

        public const string ObjectPostProcessedEvent = "ObjectPostProcessedEvent";

        public const string ShutDownRemediationsService = "ShutDownRemediationsServiceEvent";

        /// <summary>
        /// FilePostProcessedEvent, GetTelemetryConfig and LicenseDataApi take their queue names
        /// from QueuesManagement rather than from literals, so those names are set there.
        /// </summary>
        public const string FilePostProcessedEvent = "FilePostProcessedEvent";
        /// <summary>
        /// GetTelemetryConfig's entry is the only one that passes QueueOptions explicitly.
        /// </summary>
        public const string GetTelemetryConfig = "GetTelemetryConfigEvent";
        public const string LicenseDataApi = "LicenseDataApiEvent";

        /// <summary>
        /// A collection initializer fills this map by calling Add, so two constants with equal
        /// values would throw the first time Events is touched. Every route but FilePostProcessedEvent
        /// (a fanout shared by competing consumers) uses a "direct" exchange, which delivers on an exact routing-key match. Several events share one
        /// exchange and are told apart only by their key, so a key reused on the same exchange
        /// would deliver to both bound queues. Queue names are chosen separately from keys.
        /// </summary>
        private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
        {
            { AddNewScanSchedule, new EventBusOptions("add_new_scan_schedule_queue", "gateway_dispatcher", "direct", "add_new_scan_schedule") },
            { RemoveScansFromScheduler, new EventBusOptions("delete_scan_schedule_queue", "gateway_dispatcher", "direct", "delete_scan_schedule") },
            { ScanCompleted, new EventBusOptions("scan_completed_queue", "dispatcher_notification", "direct", "scan_completed") },
            { NewUser, new EventBusOptions("new_user_queue", "gateway_notification", "direct", "new_user") },
            { UpdatedUser, new EventBusOptions("update_user_queue", "gateway_notification", "direct", "update_user") },
            { TestSmtpConnection, new EventBusOptions("test_smtp_connection_queue", "gateway_notification", "direct", "test_smtp_connection") },
            { StorageAdded, new EventBusOptions("storage_added_queue", "gateway_security_checklist", "direct", "storage_added") },
            { StorageDeleted, new EventBusOptions("storage_deleted_queue", "gateway_security_checklist", "direct", "storage_deleted") },
            { VerifySecurityChecklist, new EventBusOptions("verify_security_checklist_queue", "gateway_security_checklist", "direct", "verify_security_checklist") },
            { RequestResetPassword, new EventBusOptions("reset_password_queue", "gateway_notification", "direct", "reset_password") },
            { ResetPasswordCompleted, new EventBusOptions("reset_password_completed_queue", "gateway_notification", "direct", "reset_password_completed") },
            { UpdateSecurityChecklistActivation, new EventBusOptions("update_security_checklist_activation_queue", "gateway_security_checklist", "direct", "update_security_checklist_activation") },
            { EnableAllSecurityChecklistItems, new EventBusOptions("enable_all_security_checklist_items_queue", "gateway_security_checklist", "direct", "enable_all_security_checklist_items") },
            { AddLog, new EventBusOptions("add_log_queue", "add_log", "direct", "add_log") },
            { RetrieveLogs, new EventBusOptions("retrieve_logs_queue", "gateway_logging", "direct", "retrieve_logs") },
            { CleanupLogs, new EventBusOptions("cleanup_logs_queue", "dispatcher_logging", "direct", "cleanup_logs") },
            { ModifyExternalLogger, new EventBusOptions("modify_external_logger_queue", "gateway_logging", "direct", "modify_external_logger") },
            { RetrieveExternalLoggers, new EventBusOptions("retrieve_external_loggers_queue", "gateway_logging", "direct", "retrieve_external_loggers") },
            { RequestRevertEncryptedObject, new EventBusOptions("revert_encrypted_object_start_queue", "gateway_remediations", "direct", "revert_encrypted_file_start") },
            { RevertEncryptedObjectCompletedApi, new EventBusOptions("revert_encrypted_file_completed_api_queue", "remediations_gateway", "direct", "revert_encrypted_file_completed_api")},
            {
                ComputeChartDataApi,
                new EventBusOptions("compute_chart_data_api_queue", "dispatcher_gateway", "direct",
                    "compute_chart_data_api")
            },
            { ObjectPostProcessedEvent, new EventBusOptions("object_post_processed_queue", "remediations_notification", "direct", "object_post_processed")},
            { ShutDownRemediationsService, new EventBusOptions("shutdown_queue", "gateway_remediations", "direct", "shutdown_remediations_service")},
            { FilePostProcessedEvent, EventBusOptions.ForFanoutCompetingConsumer(QueuesManagement.FilePostProcessedQueue, "file_post_processed_exchange") },
            // Declared non-durable, as the job dispatcher declares it; a durable declare of the same exchange is refused.
            { GetTelemetryConfig, new EventBusOptions(QueuesManagement.GetTelemetryConfigQueue, "job_dispatcher", "direct", "get_telemetry_config", new QueueOptions(false, false, false, false, null)) },
            { LicenseDataApi, new EventBusOptions(QueuesManagement.LicenceDataApiQueue, "dispatcher_gateway", "direct", "license_data_api") },
        };

        /// <summary>
        /// Looks up by string value with the dictionary's default ordinal comparer. An unknown key
        /// throws KeyNotFoundException and a null key throws ArgumentNullException, so any event a
        /// service publishes or consumes needs an entry in Options first.
        /// </summary>
        public static EventBusOptions GetOptions(string key) => Options[key];

        /// <summary>
        /// Each consumer group gets its own queue on the fanout, so every service instance
        /// receives every broadcast.
        /// </summary>
        public static EventBusOptions GetReconfigureTelemetryFanoutEventOptions(string consumerGroupName) =>
            EventBusOptions.ForFanoutSubscriber(consumerGroupName, QueuesManagement.ReconfigureTelemetryFanoutExchange, new FanoutSubscriberQueueOptions());

        /// <summary>
        /// Same shape as the telemetry variant, but bound to the event bus reconfiguration
        /// exchange. Each call creates new FanoutSubscriberQueueOptions, so no instance is shared
        /// between callers.
        /// </summary>
        public static EventBusOptions GetReconfigureEventBusFanoutEventOptions(string consumerGroupName) =>
            EventBusOptions.ForFanoutSubscriber(consumerGroupName, QueuesManagement.ReconfigureEventBusFanoutExchange, new FanoutSubscriberQueueOptions());
    }
}
