/*
 * Maps each event name to the settings used to publish or subscribe to it on the bus: a queue, an
 * exchange, the exchange type and a routing key. Callers pass one of the string constants to
 * GetOptions, which looks it up in the private Options table. That table is built once, when the
 * type initializes. The constants themselves are the table's keys, so the string value decides the
 * match, not the field name. Every constant declared at the top has an entry, and the nested Names
 * class repeats some of them under other names with identical values.
 */
using System.Collections.Generic;

namespace jalridex.mdcs.eventbus
{
	/// <summary>
	/// Options is filled by a collection initializer, which calls Add for each entry. If two
	/// constants ever had equal values, Add would throw during type initialization, and every later
	/// GetOptions call would fail with TypeInitializationException. Each new constant therefore
	/// needs a value unused by the others, plus its own table entry.
	/// </summary>
	public static class Events
	{

		/// <summary>
		/// FileDiscovered and DiscoveryError both use the discovery_load_balancer exchange. Only
		/// their routing keys, file_discovered and discovery_error, decide which queue gets each
		/// message.
		/// </summary>
		public const string FileDiscovered = "FileDiscoveredEvent";
		public const string DiscoveryError = "DiscoveryErrorEvent";
		/// <summary>
		/// StartDiscovery, DiscoveryStopped, StartSingleFileDiscovery, ShutDownDiscoveryService and
		/// WebHookDiscoveryObject all publish to the gateway_discovery exchange. A queue bound with
		/// one of their routing keys sees none of the others.
		/// </summary>
		public const string StartDiscovery = "StartDiscoveryEvent";
		/// <summary>
		/// The stop event's options use queue stop_discovery_queue with routing key
		/// discovery_stopped, so the queue name and the key do not match word for word.
		/// </summary>
		public const string DiscoveryStopped = "DiscoveryStoppedEvent";
        /// <summary>
        /// ScanStopped is the only entry on the gateway_scanning exchange.
        /// </summary>
        public const string ScanStopped = "ScanStoppedEvent";
        public const string StartSingleFileDiscovery = "StartSingleFileDiscovery";
		public const string ShutDownDiscoveryService = "ShutDownDiscoveryServiceEvent";

		/// <summary>
		/// FileScanned and FailedToScanFile share the scanning_post_actions exchange. Their routing
		/// keys are file_scanned and failed_file_scan, and each feeds its own queue.
		/// </summary>
		public const string FileScanned = "FileScannedEvent";
		/// <summary>
		/// ScanCompleted goes out on dispatcher_notification, an exchange no other entry uses.
		/// </summary>
		public const string ScanCompleted = "ScanCompletedEvent";
        public const string FailedToScanFile = "FailedToScanFileEvent";
		public const string ShutDownPostActionsService = "ShutDownPostActionsServiceEvent";
		/// <summary>
		/// Both scan schedule events are routed through the gateway_dispatcher exchange. Removal
		/// uses the key delete_scan_schedule, which is worded differently from this constant's
		/// value.
		/// </summary>
		public const string AddNewScanSchedule = "AddNewScanSchedule";
		public const string RemoveScansFromScheduler = "RemoveScansFromScheduler";
		/// <summary>
		/// NewUser, UpdatedUser, TestSmtpConnection, RequestResetPassword and
		/// ResetPasswordCompleted all share the gateway_notification exchange.
		/// </summary>
		public const string NewUser = "NewUser";
		public const string UpdatedUser = "UpdatedUser";
        /// <summary>
        /// StorageAdded and StorageDeleted sit on gateway_security_checklist with plain routing
        /// keys. The other security checklist entries on that exchange carry the _Low suffix
        /// instead.
        /// </summary>
        public const string StorageAdded = "StorageAdded";
        public const string StorageDeleted = "StorageDeleted";
		public const string VerifySecurityChecklist = "VerifySecurityChecklist";
        public const string CorePoolUpdated = "CorePoolUpdated";
		/// <summary>
		/// The value ends with a space, and that space is part of the dictionary key. A lookup with
		/// the bare word RequestResetPassword finds no entry, so callers must pass this constant.
		/// </summary>
		public const string RequestResetPassword = "RequestResetPassword ";
		public const string ResetPasswordCompleted = "ResetPasswordCompleted";
        public const string UpdateSecurityChecklistActivation = "UpdateSecurityChecklistActivation";
        public const string EnableAllSecurityChecklistItems = "EnableAllSecurityChecklistItems";

        /// <summary>
        /// This value matches its own field name, and Names declares a field with the same name.
        /// That is why Names has to qualify it as Events.FilePostProcessedEvent.
        /// </summary>
        public const string FilePostProcessedEvent = "FilePostProcessedEvent";
		/// <summary>
		/// FileReadyForScan is published on load_balancer_scanning. MetaDefenderCoreUnavailable
		/// uses scanning_load_balancer, an exchange whose name has the same two parts in reverse
		/// order.
		/// </summary>
		public const string FileReadyForScan = "FileReadyForScan";
		public const string MetaDefenderCoreUnavailable = "MetaDefenderCoreUnavailable";
		/// <summary>
		/// AddLog is the only entry whose exchange has the same name as its routing key, add_log.
		/// No other event shares that exchange.
		/// </summary>
		public const string AddLog = "AddLog";
		/// <summary>
		/// RetrieveLogs, ModifyExternalLogger and RetrieveExternalLoggers all go through
		/// gateway_logging. CleanupLogs is on a separate exchange, dispatcher_logging.
		/// </summary>
		public const string RetrieveLogs = "RetrieveLogs";
		public const string CleanupLogs = "CleanupLogs";
		public const string ModifyExternalLogger = "ModifyExternalLogger";
		public const string RetrieveExternalLoggers = "RetrieveExternalLoggers";
        /// <summary>
        /// The start event is published on gateway_post_action and the completion event on
        /// post_action_gateway. These are two distinct exchanges, so a subscriber to one does not
        /// receive the other.
        /// </summary>
        public const string RevertEncryptedFileStart = "RevertEncryptedFileStart";
        public const string RevertEncryptedFileComplete = "RevertEncryptedFileComplete";
        public const string TestSmtpConnection = "TestSmtpConnection";
		/// <summary>
		/// The options for this event use event_based_discovery_queue and the event_based_discovery
		/// key on gateway_discovery. Neither name repeats this constant's value.
		/// </summary>
		public const string WebHookDiscoveryObject = "WebHookDiscoveryObject";

		/// <summary>
		/// All four terraform events use the gateway_terraform exchange.
		/// CleanTerraformEnvironment's queue and routing key shorten "environment" to "env".
		/// </summary>
		public const string GenerateTerraformScript = "GenerateTerraformScript";
		public const string RunTerraformScript = "RunTerraformScript";
		public const string CleanTerraformEnvironment = "CleanTerraformEnvironment";
		public const string GetTerraformScript = "GetTerraformScript";

		/// <summary>
		/// The aliases hold the same strings as the outer constants, so GetOptions returns the same
		/// entry whichever name is passed. As const fields, they can be used wherever a constant
		/// expression is required.
		/// </summary>
		public static class Names
		{
			/// <summary>
			/// No member of Names is called FileScanned, so this simple name binds to the outer
			/// Events constant.
			/// </summary>
			public const string FileScannedEvent = FileScanned;
			public const string FailedToScanFileEvent = FailedToScanFile;
			public const string ShutDownPostActionsServiceEvent = ShutDownPostActionsService;
			/// <summary>
			/// Inside Names, the bare name would bind to this very field, which would be a circular
			/// constant definition the compiler rejects. The qualification points it at the outer
			/// constant. The two lines below follow the same rule.
			/// </summary>
			public const string FilePostProcessedEvent = Events.FilePostProcessedEvent;
			public const string RevertEncryptedFileStart = Events.RevertEncryptedFileStart;
			public const string RevertEncryptedFileComplete = Events.RevertEncryptedFileComplete;
		}

		/// <summary>
		/// Every entry uses a direct exchange, so a queue gets a message only when the routing key
		/// matches its binding exactly. Several events share one exchange and differ only in queue
		/// and routing key.
		/// </summary>
		private static readonly Dictionary<string, EventBusOptions> Options = new Dictionary<string, EventBusOptions>
		{
				//Scan Schedule	
			{
				AddNewScanSchedule,
				new EventBusOptions("add_new_scan_schedule_queue", "gateway_dispatcher", "direct", "add_new_scan_schedule")
			},
			{
				RemoveScansFromScheduler,
				new EventBusOptions("delete_scan_schedule_queue", "gateway_dispatcher", "direct", "delete_scan_schedule")
			},
			// Discovery Service
			{
				StartDiscovery,
				new EventBusOptions("start_discovery_queue", "gateway_discovery", "direct", "start_discovery")
			},
			{
				DiscoveryStopped,
				new EventBusOptions("stop_discovery_queue", "gateway_discovery", "direct", "discovery_stopped")
			},
            {
                StartSingleFileDiscovery,
                new EventBusOptions("start_single_file_discovery_queue", "gateway_discovery", "direct", "start_single_file_discovery")
            },
            //Scanning Service
            {
                ScanStopped,
                new EventBusOptions("scan_stop_queue", "gateway_scanning", "direct", "scan_stopped")
            },
			//FilesQueue
			{
				FileDiscovered,
				new EventBusOptions("file_discovered_queue", "discovery_load_balancer", "direct", "file_discovered")
			},
			{
				DiscoveryError,
				new EventBusOptions("discovery_error_queue", "discovery_load_balancer", "direct", "discovery_error")
			},
			{
				FileScanned,
				new EventBusOptions("file_scanned_queue", "scanning_post_actions", "direct", "file_scanned")
			},
			{
				FailedToScanFile,
				new EventBusOptions("failed_scanning_queue", "scanning_post_actions", "direct", "failed_file_scan")
			},
			{
				ScanCompleted,
				new EventBusOptions("scan_completed_queue", "dispatcher_notification", "direct", "scan_completed")
			},
			// One queue per shutdown event, acknowledged on delivery: the handler ends the process before it returns.
			{
				ShutDownDiscoveryService,
				new EventBusOptions("shutdown_discovery_service_queue", "gateway_discovery", "direct", "shutdown_discovery_service", autoAcknowledge: true)
			},
			{
				ShutDownPostActionsService,
				new EventBusOptions("shutdown_post_actions_service_queue", "gateway_post_action", "direct", "shutdown_post_actions_service", autoAcknowledge: true)
			},
			// Security Checklist Operation
			{
				NewUser,
				new EventBusOptions("new_user_queue", "gateway_notification", "direct", "new_user")
			},
			{
				UpdatedUser,
				new EventBusOptions("update_user_queue", "gateway_notification", "direct", "update_user")
			},
			{
				TestSmtpConnection,
				new EventBusOptions("test_smtp_connection_queue", "gateway_notification", "direct", "test_smtp_connection")
			},
			{
				StorageAdded,
				new EventBusOptions("storage_added_queue", "gateway_security_checklist", "direct", "storage_added")
			},
			{
				StorageDeleted,
				new EventBusOptions("storage_deleted_queue", "gateway_security_checklist", "direct", "storage_deleted")
			},
			// The security checklist service (022) takes these requests on the newer bus's priority queues, which bind the
			// routing key with the message's priority appended; the gateway's requests carry none, so they go as Low.
			{
				VerifySecurityChecklist,
				new EventBusOptions("verify_security_checklist_queue", "gateway_security_checklist", "direct", "verify_security_checklist_Low")
			},
			// The load balancer (015) binds its pool updates the same way.
			{
				CorePoolUpdated,
				new EventBusOptions("core_pool_updated_queue", "gateway_load_balancer", "direct", "core_pool_updated_Low")
			},
			 {
				RequestResetPassword,
				new EventBusOptions("reset_password_queue", "gateway_notification", "direct", "reset_password")
			},
			{
				  ResetPasswordCompleted,
				  new EventBusOptions("reset_password_completed_queue", "gateway_notification", "direct", "reset_password_completed")
			},
			{
				UpdateSecurityChecklistActivation,
				new EventBusOptions("update_security_checklist_activation_queue", "gateway_security_checklist", "direct", "update_security_checklist_activation_Low")
			},
            {
                EnableAllSecurityChecklistItems,
                new EventBusOptions("enable_all_security_checklist_items_queue", "gateway_security_checklist", "direct", "enable_all_security_checklist_items_Low")
            },
			{
				FilePostProcessedEvent,
				new EventBusOptions("file_post_processed_queue", "post_actions_notification", "direct", "file_post_processed")
			},
			{
				FileReadyForScan,
				new EventBusOptions("file_ready_for_scan_queue", "load_balancer_scanning", "direct", "file_ready_for_scan")
			},
			{
				MetaDefenderCoreUnavailable,
				new EventBusOptions("meta_defender_core_unavailable_queue", "scanning_load_balancer", "direct", "meta_defender_core_unavailable")
			},
			// Logging
			{
				AddLog,
				new EventBusOptions("add_log_queue", "add_log", "direct", "add_log")
			},
			{
				RetrieveLogs,
				new EventBusOptions("retrieve_logs_queue", "gateway_logging", "direct", "retrieve_logs")
			},
			{
				CleanupLogs,
				new EventBusOptions("cleanup_logs_queue", "dispatcher_logging", "direct", "cleanup_logs")
			},
			{
				ModifyExternalLogger,
				new EventBusOptions("modify_external_logger_queue", "gateway_logging", "direct", "modify_external_logger")
			},
			{
				RetrieveExternalLoggers,
				new EventBusOptions("retrieve_external_loggers_queue", "gateway_logging", "direct", "retrieve_external_loggers")
			},
            //Webhook
            {
                WebHookDiscoveryObject,
                new EventBusOptions("event_based_discovery_queue", "gateway_discovery", "direct", "event_based_discovery")
            },
            //Terraform
            {
                GenerateTerraformScript,
                new EventBusOptions("generate_terraform_script_queue", "gateway_terraform", "direct", "generate_terraform_script")
            },
            {
                RunTerraformScript,
                new EventBusOptions("run_terraform_script_queue", "gateway_terraform", "direct", "run_terraform_script")
            },
            {
                CleanTerraformEnvironment,
                new EventBusOptions("clean_terraform_env_queue", "gateway_terraform", "direct", "clean_terraform_env")
            },
            {
                GetTerraformScript,
                new EventBusOptions("get_terraform_script_queue", "gateway_terraform", "direct", "get_terraform_script")
            },
            //Revert Encrypted File
            {
                RevertEncryptedFileStart,
                new EventBusOptions("revert_encrypted_file_start_queue", "gateway_post_action", "direct", "revert_encrypted_file_start")
            },
            {
                RevertEncryptedFileComplete,
                new EventBusOptions("revert_encrypted_file_complete_queue", "post_action_gateway", "direct", "revert_encrypted_file_complete")
            }
        };

        /// <summary>
        /// Returns the options stored for key and has no fallback. The Dictionary indexer throws
        /// KeyNotFoundException for an unknown key and ArgumentNullException for null.
        /// </summary>
        public static EventBusOptions GetOptions(string key)
		{
			// For example, GetOptions(Events.FileScanned) gives queue file_scanned_queue, exchange
			// scanning_post_actions, type direct and routing key file_scanned.
			return Options[key];
		}
	}
}
