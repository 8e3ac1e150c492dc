/*
 * Collects the string names of message queues, a few exchange names and routing-key prefixes as
 * constants, and classifies a queue name two ways. IsQueueNameMatching looks for the exact string
 * in NoPriorityQueues. IsQueueNameMatchingWildcard tests it against NoPriorityWildCardQueues,
 * regular expressions built from the prefix constants and the private "_queue" suffix. Both lists
 * are built once during static initialization. A constant affects classification only if it is
 * also written into one of the lists. The two checks are independent: neither calls the other, and
 * a name can satisfy both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using jalridex.mdcs.common;

namespace jalridex.mdss.eventbus.common
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for this static queues class")]
    public static class QueuesManagement
    {        
        /// <summary>
        /// Storage and account queue names; every value in this group appears in NoPriorityQueues,
        /// so IsQueueNameMatching returns true for each. The lists compare the string values, not
        /// the constant names, so editing a value changes which broker name is classified even if
        /// the constant name stays the same.
        /// </summary>
        public const string AddStorageQueue = "add_storage_queue";
        public const string UpdateStorageQueue = "update_storage_queue";
        public const string DeleteStorageQueue = "delete_storage_queue";
        public const string ImportStorageQueue = "import_storage_queue";
        public const string EnumerateStorageContentRequestQueue = "enumerate_storage_content_request_queue";
        public const string EnumerateAccountSourcesRequestQueue = "enumerate_account_sources_request_queue";
        public const string StorageDbQueryQueue = "storage_db_query_queue";
        public const string StorageAddedQueue = "storage_added_queue";
        public const string StorageDeletedQueue = "storage_deleted_queue";
        public const string StorageUpdatedQueue = "storage_updated_queue";
        public const string AccountUpdatedQueue = "account_updated_queue";
        public const string AddStorageRequestQueue = "add_storage_request_queue";
        public const string UpdateStorageRequestQueue = "update_storage_request_queue";
        /// <summary>
        /// Both this value and the next one also fit the "validate_storage_.*_queue" pattern, with
        /// ".*" taking "finished" or "partition" respectively.
        /// </summary>
        public const string ValidateStorageFinishedQueue = "validate_storage_finished_queue";
        public const string ValidateStoragePartitionQueue = "validate_storage_partition_queue";
        
        /// <summary>
        /// Group queue names; all five are listed in NoPriorityQueues.
        /// </summary>
        public const string AddGroupQueue = "add_group_queue";
        public const string UpdateGroupQueue = "update_group_queue";
        public const string DeleteGroupQueue = "delete_group_queue";
        public const string ImportGroupQueue = "import_group_queue";
        public const string GroupDbQueryQueue = "group_db_query_queue";
        
        /// <summary>
        /// Account queue names; all five are listed in NoPriorityQueues.
        /// </summary>
        public const string AddAccountQueue = "add_account_queue";
        public const string UpdateAccountQueue = "update_account_queue";
        public const string DeleteAccountQueue = "delete_account_queue";
        public const string ImportAccountQueue = "import_account_queue";
        public const string AccountDbQueryQueue = "account_db_query_queue";
        
        public const string EnumerateAccountAvailableStorageUnitsRequestQueue = "enumerate_account_available_storage_units_request_queue";
        public const string StartAccountAutodiscoveryQueue = "start_account_autodiscovery_queue";
        /// <summary>
        /// The value has no "_queue" suffix, so none of the wildcard patterns can match it; it is
        /// classified only through its entry in NoPriorityQueues.
        /// </summary>
        public const string StartAutodiscoveryJobOnDemandEventQueue = "start_autodiscovery_job_on_demand";
        
        /// <summary>
        /// GetScanPoolQueue and GetScanPoolsQueue are not in NoPriorityQueues and fit no wildcard,
        /// so both checks return false for them. The add, update, delete and import names below
        /// them are listed.
        /// </summary>
        public const string GetScanPoolQueue = "get_scan_pool_queue";
        public const string GetScanPoolsQueue = "get_scan_pools_queue";
        public const string AddScanPoolQueue = "add_scan_pool_queue";
        public const string UpdateScanPoolQueue = "update_scan_pool_queue";
        public const string DeleteScanPoolQueue = "delete_scan_pool_queue";
        /// <summary>
        /// The value uses the plural "scan_pools" although the constant name is singular; lookups
        /// use the value.
        /// </summary>
        public const string ImportScanPoolQueue = "import_scan_pools_queue";
        
        /// <summary>
        /// As with scan pools, the two get names here are absent from NoPriorityQueues. The
        /// remaining scan instance, workflow validation and scan names through ScanCompletedQueue
        /// are all listed.
        /// </summary>
        public const string GetScanInstanceQueue = "get_scan_instance_queue";
        public const string GetScanInstancesQueue = "get_scan_instances_queue";
        public const string AddScanInstanceQueue = "add_scan_instance_queue";
        public const string UpdateScanInstanceQueue = "update_scan_instance_queue";
        public const string DeleteScanInstanceQueue = "delete_scan_instance_queue";
        /// <summary>
        /// The value uses the plural "scan_instances" although the constant name is singular.
        /// </summary>
        public const string ImportScanInstanceQueue = "import_scan_instances_queue";
        public const string WorkflowValidationScanInstanceQueue = "workflow_validation_scan_instance_queue";
        public const string WorkflowValidationScanPoolQueue = "workflow_validation_scan_pool_queue";
        public const string CreateRtpScanQueue = "create_rtp_scan_queue";
        public const string ConfigureRtpScanQueue = "configure_rtp_scan_queue";
        public const string StartScanQueue = "start_scan_queue";
        public const string StopScanQueue = "stop_scan_queue";
        public const string OnDemandReprocessQueue = "on_demand_reprocess_queue";
        public const string UpdateScanQueue = "update_scan_queue";
        public const string DeleteScanQueue = "delete_scan_queue";
        public const string DeleteRtpScanQueue = "delete_rtp_scan_queue";
        public const string ImportScanQueue = "import_scan_queue";
        public const string ScanCompletedQueue = "scan_completed_queue";
        
        /// <summary>
        /// Workflow, snapshot and test queue names from here through TestScanInstanceQueue are all
        /// listed in NoPriorityQueues.
        /// </summary>
        public const string AddWorkflowQueue = "add_workflow_queue";
        public const string UpdateWorkflowQueue = "update_workflow_queue";
        public const string DeleteWorkflowQueue = "delete_workflow_queue";
        public const string SetDefaultWorkflowQueue = "set_default_workflow_queue";
        public const string ImportWorkflowQueue = "import_workflow_queue";
        
        public const string GetScanWorkflowSnapshotsQueue = "get_scan_workflow_snapshots_queue";
        public const string GetScanWorkflowSnapshotQueue = "get_scan_workflow_snapshot_queue";
        public const string ImportScanWorkflowSnapshotQueue = "import_scan_workflow_snapshot_queue";
        public const string RefreshWorkflowSupportedTechnologiesQueue = "refresh_workflow_supported_technologies_queue";
        public const string RefreshAllWorkflowsSupportedTechnologiesQueue = "refresh_all_workflows_supported_technologies_queue";
        
        public const string TestScanInstanceQueue = "test_scan_instance_queue";
        
        /// <summary>
        /// ScheduleJobToSchedulerQueue, UpdateScanScheduleQueue and
        /// RemoveScheduleJobFromSchedulerQueue are listed. CreateScanScheduleQueue,
        /// GetScheduledScanQueryDb and DeleteScanScheduleQueue are not, so IsQueueNameMatching
        /// returns false for those three.
        /// </summary>
        public const string ScheduleJobToSchedulerQueue = "schedule_job_to_scheduler_queue";
        public const string CreateScanScheduleQueue = "create_scan_schedule_queue";
        /// <summary>
        /// The constant name ends in "QueryDb" but the value is "get_scan_schedule_query_queue".
        /// </summary>
        public const string GetScheduledScanQueryDb = "get_scan_schedule_query_queue";
        public const string UpdateScanScheduleQueue = "update_scan_schedule_queue";
        public const string RemoveScheduleJobFromSchedulerQueue = "remove_schedule_job_from_scheduler_queue";
        public const string DeleteScanScheduleQueue = "delete_scan_schedule_queue";
                
        /// <summary>
        /// Statistics, report and license validation names; all seven are listed in
        /// NoPriorityQueues.
        /// </summary>
        public const string UpdateWorkflowSnapShotsRemediationsStatisticsQueue = "update_workflow_snapshots_remediations_statistics_queue";
        public const string GenerateWorkflowSnapShotsRemediationsStatisticsQueue = "generate_workflow_snapshots_remediations_statistics_queue";
        public const string GenerateScanStatisticsQueue = "generate_scan_statistics_queue";
        public const string StatisticsAcknowledgementQueue = "statistics_acknowledgement_queue";
        public const string TriggerStatisticsOrchestrationQueue = "trigger_statistics_orchestration_queue";
        public const string ReportGeneratedQueue = "report_generated_queue";
        public const string LicenseValidationQueue = "license_validation_queue";

        /// <summary>
        /// Token queue names; all seven values in this and the following group use the plural
        /// "tokens" and are listed in NoPriorityQueues.
        /// </summary>
        public const string DeleteRefreshToken = "delete_refresh_tokens_queue";
        public const string DeleteResetToken = "delete_reset_tokens_queue";
        
        public const string GetResetToken = "get_reset_tokens_queue";
        public const string GetRefreshToken = "get_refresh_tokens_queue";
        public const string UpdateRefreshToken = "update_refresh_tokens_queue";
        public const string AddRefreshToken = "add_refresh_tokens_queue";
        public const string AddResetToken = "add_reset_tokens_queue";
        
        /// <summary>
        /// User queue names from here through ResetPasswordCompletedQueue are all listed in
        /// NoPriorityQueues. ImportUsersQueue further down is not.
        /// </summary>
        public const string GetUsersQueue = "get_users_queue";
        public const string GetUserToursQueue = "get_user_tours_queue";
        public const string FinalizeUserTourQueue = "finalize_user_tour_queue";
        public const string GetUserQueryQueue = "get_user_query_queue";
        public const string RegisterUserQueue = "register_user_queue";
        
        public const string CreateUserQueue = "create_user_queue";
        public const string DeleteUserQueue = "delete_user_queue";
        public const string UpdateUserQueue = "update_user_queue";
        
        public const string NewUserQueue = "new_user_queue";
        public const string UpdatedUserQueue = "updated_user_queue";
        
        public const string ResetPasswordQueue = "reset_password_queue";
        public const string ResetPasswordCompletedQueue = "reset_password_completed_queue";
        
        /// <summary>
        /// API key queue names; the values spell "apikey" as one word, and all five are listed.
        /// </summary>
        public const string AddApiKeyQueue = "add_apikey_queue";
        public const string DeleteApiKeyQueue = "delete_apikey_queue";
        public const string UpdateApiKeyQueue = "update_apikey_queue";
        public const string GetApiKeyQueue = "get_apikey_queue";
        public const string GetApiKeysQueue = "get_apikeys_queue";
        
        public const string TestSmtpConnectionQueue = "test_smtp_connection_queue";
        
        /// <summary>
        /// All logging, chart and license data names in this group are listed in NoPriorityQueues.
        /// </summary>
        public const string RetrieveLogsQueue = "retrieve_logs_queue";
        public const string AddLogQueue = "add_log_queue";
        public const string ModifyExternalLoggerQueue = "modify_external_logger_queue";
        public const string RetrieveExternalLoggersQueue = "retrieve_external_loggers_queue";
        /// <summary>
        /// The value "get_external_loggers_queue" is plural while the constant name is singular. It
        /// is distinct from RetrieveExternalLoggersQueue's value on the previous line.
        /// </summary>
        public const string GetExternalLoggerQueue = "get_external_loggers_queue";
        public const string ComputeChartDataApiQueue = "compute_chart_data_api_queue";
        public const string LicenceDataApiQueue = "license_data_api_queue";
        
        public const string TriggeredActionCompletedQueue = "triggered_action_completed_queue";

        /// <summary>
        /// Of the VPack names, only the storage add, update and delete are listed in
        /// NoPriorityQueues. The retention, notifications and SMTP updates on the next three lines
        /// are not, so IsQueueNameMatching returns false for them.
        /// </summary>
        public const string AddVPackStorageQueue = "add_vpack_storage_queue";
        public const string UpdateVPackStorageQueue = "update_vpack_storage_queue";
        public const string DeleteVPackStorageQueue = "delete_vpack_storage_queue";
        public const string UpdateVPackRetentionQueue = "update_vpack_retention_queue";
        public const string UpdateVPackNotificationsQueue = "update_vpack_notifications_queue";
        public const string UpdateVPackSmtpQueue = "update_vpack_smtp_queue";
        public const string GetSmtpConfigQueue = "get_smtp_config_queue";
        public const string UpdateSmtpConfigQueue = "update_smtp_config_queue";
        public const string GetNotificationsConfigQueue = "get_notifications_config_queue";
        public const string UpdateNotificationsConfigQueue = "update_notifications_config_queue";
        public const string FilePostProcessedQueue = "file_post_processed_queue";
        public const string SendEmailNotificationQueue = "send_email_notification_queue";
        /// <summary>
        /// This value ends in "_exchange" rather than "_queue" and is in neither list.
        /// RetrieveArchiveResultsQueue and GraphSubscriptionQueue below are also unlisted.
        /// </summary>
        public const string CancelFileFanout = "files_exchange";
        public const string RetrieveArchiveResultsQueue = "retrieve_archive_results_queue";
        public const string ProcessRemainingArchiveFilesQueue = "process_remaining_archive_files_queue";
        /// <summary>
        /// The value has no "_queue" suffix; it is classified only through its exact entry in
        /// NoPriorityQueues.
        /// </summary>
        public const string DeleteEmptyFolders = "delete_empty_folders";
        public const string GraphSubscriptionQueue = "graph_subscription_queue";
        /// <summary>
        /// Listed in NoPriorityQueues, but it does not fit the TestStoragesPrefix wildcard because
        /// "test_storage_" lacks the "s" of "test_storages_".
        /// </summary>
        public const string TestStorageFinishedQueue = "test_storage_finished_queue";
        
        /// <summary>
        /// Password, authentication, access token and SSO names from here through
        /// ImportSsoConfigurationQueue are all listed.
        /// </summary>
        public const string UpdatePasswordQueue = "update_password_queue";
        public const string AuthenticateUserQueue = "authenticate_user_queue";
        public const string AuthenticateRequestQueue = "authenticate_request_queue";
        
        public const string RefreshAccessTokenQueue = "refresh_access_token_queue";

        public const string GetSsoConfigurationQueue = "get_sso_configuration_queue";
        public const string UpdateSsoConfigurationQueue = "update_sso_configuration_queue";
        public const string ImportSsoConfigurationQueue = "import_sso_configuration_queue";

        /// <summary>
        /// Unlike the other user queue names, this one is not in NoPriorityQueues, so
        /// IsQueueNameMatching returns false for it.
        /// </summary>
        public const string ImportUsersQueue = "import_users_queue";
        /// <summary>
        /// These two values end in "_exchange" and are in neither list.
        /// </summary>
        public const string ReconfigureTelemetryFanoutExchange = "reconfigure_telemetry_exchange";
        public const string ReconfigureEventBusFanoutExchange = "reconfigure_eventbus_exchange";
        
        /* other requests */
        public const string GetTelemetryConfigQueue = "get_telemetry_config_queue";
        /// <summary>
        /// The telemetry configuration, deployment id and both ABAC names are all listed in
        /// NoPriorityQueues.
        /// </summary>
        public const string GetDeploymentIdQueue = "get_deploymentid_queue";
        public const string AbacQueryQueue = "abac_query_queue";
        public const string AbacCommandQueue = "abac_command_queue";

        /// <summary>
        /// The get, add, update and delete remediation names are listed. RemediationCompletedQueue
        /// is not, so IsQueueNameMatching returns false for it.
        /// </summary>
        public const string GetRemediations = "get_remediations_queue";
        public const string AddRemediationQueue = "add_remediation_queue";
        public const string UpdateRemediationQueue = "update_remediation_queue";
        public const string DeleteRemediationQueue = "delete_remediation_queue";
        public const string RemediationCompletedQueue = "remediation_completed_queue";

        /// <summary>
        /// Suffix appended to every wildcard pattern below. Being private, it is not one of the
        /// exposed names.
        /// </summary>
        private const string Queue = "_queue";

        /// <summary>
        /// Listed in NoPriorityQueues.
        /// </summary>
        public const string GetScanQueue = "get_scan_queue";
        
        // ReEncryption
        public const string DataReEncryptionAcknowledgementQueue = "data_re_encryption_acknowledged_queue";
        /// <summary>
        /// The acknowledgement name above (value "data_re_encryption_acknowledged_queue") and this
        /// begin name open the re-encryption group. Then come nine data kinds, each with a
        /// re-encrypt, promote and rollback name. All 29 values are listed in NoPriorityQueues.
        /// </summary>
        public const string BeginReEncryptionQueue = "begin_re_encryption_queue";
        
        public const string ReEncryptAccountsQueue = "re_encrypt_accounts_queue";
        public const string PromoteAccountsQueue = "promote_accounts_queue";
        public const string RollbackAccountsQueue = "rollback_accounts_queue";
        
        public const string ReEncryptApiKeysQueue = "re_encrypt_api_keys_queue";
        public const string PromoteApiKeysQueue = "promote_api_keys_queue";
        public const string RollbackApiKeysQueue = "rollback_api_keys_queue";
        
        public const string ReEncryptTokensQueue = "re_encrypt_tokens_queue";
        public const string PromoteTokensQueue = "promote_tokens_queue";
        public const string RollbackTokensQueue = "rollback_tokens_queue";
        
        public const string ReEncryptSmtpQueue = "re_encrypt_smtp_queue";
        public const string PromoteSmtpQueue = "promote_smtp_queue";
        public const string RollbackSmtpQueue = "rollback_smtp_queue";
        
        public const string ReEncryptLicenseQueue = "re_encrypt_license_queue";
        public const string PromoteLicenseQueue = "promote_license_queue";
        public const string RollbackLicenseQueue = "rollback_license_queue";
        
        public const string ReEncryptSsoQueue = "re_encrypt_sso_queue";
        public const string PromoteSsoQueue = "promote_sso_queue";
        public const string RollbackSsoQueue = "rollback_sso_queue";
        
        public const string ReEncryptAccountWorkflowSnapshotsQueue = "re_encrypt_account_workflow_snapshots_queue";
        public const string PromoteAccountWorkflowSnapshotsQueue = "promote_account_workflow_snapshots_queue";
        public const string RollbackAccountWorkflowSnapshotsQueue = "rollback_account_workflow_snapshots_queue";
        
        public const string ReEncryptAccountRemediationsQueue = "re_encrypt_account_remediations_queue";
        public const string PromoteAccountRemediationsQueue = "promote_account_remediations_queue";
        public const string RollbackAccountRemediationsQueue = "rollback_account_remediations_queue";
        
        public const string ReEncryptWorkflowSnapshotRemediationsQueue = "re_encrypt_workflow_snapshot_remediations_queue";
        public const string PromoteWorkflowSnapshotRemediationsQueue = "promote_workflow_snapshot_remediations_queue";
        public const string RollbackWorkflowSnapshotRemediationsQueue = "rollback_workflow_snapshot_remediations_queue";
        
        /// <summary>
        /// Notification, scheduled job, cleanup and heartbeat names; all seven are listed in
        /// NoPriorityQueues.
        /// </summary>
        public const string ExternalNotificationQueue = "external_notification_queue";
        public const string AddScheduledJobQueue = "add_scheduled_job_queue";
        public const string ScheduledJobCompletionQueue = "scheduled_job_completion_queue";
        public const string ExecuteScanCleanupJobQueue = "execute_scan_cleanup_job_queue";
        public const string ExecutorHeartbeatQueue = "executor_heartbeat_queue";
        public const string ExecuteObjectIdentityCleanupJobQueue = "execute_object_identity_cleanup_job_queue";
        public const string ExecuteFilePartitionCleanupJobQueue = "execute_file_partition_cleanup_job_queue";
        
        /// <summary>
        /// Exact-match set read by IsQueueNameMatching. Being a List&lt;string&gt;, Contains scans
        /// it linearly with ordinal, case-sensitive equality, so entry order does not change any
        /// result and a duplicate entry would change nothing. A new queue constant gets a true
        /// result only once its name is added here.
        /// </summary>
        private static readonly List<string> NoPriorityQueues =
        [
            GetTelemetryConfigQueue,
            GetDeploymentIdQueue,
            AbacQueryQueue,
            AbacCommandQueue,
            AddStorageQueue,
            UpdateStorageQueue,
            DeleteStorageQueue,
            ImportStorageQueue,
            EnumerateStorageContentRequestQueue,
            EnumerateAccountSourcesRequestQueue,
            StorageDbQueryQueue,
            StorageAddedQueue,
            StorageDeletedQueue,
            StorageUpdatedQueue,
            AccountUpdatedQueue,
            AddStorageRequestQueue,
            UpdateStorageRequestQueue,
            ValidateStorageFinishedQueue,
            TestStorageFinishedQueue,
            ValidateStoragePartitionQueue,
            AddGroupQueue,
            UpdateGroupQueue,
            DeleteGroupQueue,
            ImportGroupQueue,
            GroupDbQueryQueue,
            AddAccountQueue,
            UpdateAccountQueue,
            DeleteAccountQueue,
            ImportAccountQueue,
            AccountDbQueryQueue,
            EnumerateAccountAvailableStorageUnitsRequestQueue,
            StartAccountAutodiscoveryQueue,
            StartAutodiscoveryJobOnDemandEventQueue,
            AddScanPoolQueue,
            UpdateScanPoolQueue,
            DeleteScanPoolQueue,
            ImportScanPoolQueue,
            AddScanInstanceQueue,
            UpdateScanInstanceQueue,
            DeleteScanInstanceQueue,
            ImportScanInstanceQueue,
            CreateRtpScanQueue,
            ConfigureRtpScanQueue,
            StartScanQueue,
            OnDemandReprocessQueue,
            StopScanQueue,
            UpdateScanQueue,
            DeleteScanQueue,
            DeleteRtpScanQueue,
            ImportScanQueue,
            ScanCompletedQueue,
            AddWorkflowQueue,
            UpdateWorkflowQueue,
            DeleteWorkflowQueue,
            SetDefaultWorkflowQueue,
            ImportWorkflowQueue,
            GetScanWorkflowSnapshotsQueue,
            GetScanWorkflowSnapshotQueue,
            ImportScanWorkflowSnapshotQueue,
            RefreshWorkflowSupportedTechnologiesQueue,
            RefreshAllWorkflowsSupportedTechnologiesQueue,
            TestScanInstanceQueue,
            ScheduleJobToSchedulerQueue,
            UpdateScanScheduleQueue,
            RemoveScheduleJobFromSchedulerQueue,
            UpdateWorkflowSnapShotsRemediationsStatisticsQueue,
            GenerateWorkflowSnapShotsRemediationsStatisticsQueue,
            WorkflowValidationScanInstanceQueue,
            WorkflowValidationScanPoolQueue,
            ProcessRemainingArchiveFilesQueue,
            GenerateScanStatisticsQueue,
            StatisticsAcknowledgementQueue,
            TriggerStatisticsOrchestrationQueue,
            ReportGeneratedQueue,
            LicenseValidationQueue,
            GetUsersQueue,
            GetUserToursQueue,
            FinalizeUserTourQueue,
            GetUserQueryQueue,
            RegisterUserQueue,
            CreateUserQueue,
            DeleteUserQueue,
            UpdateUserQueue,
            AddApiKeyQueue,
            DeleteApiKeyQueue,
            UpdateApiKeyQueue,
            GetApiKeyQueue,
            GetApiKeysQueue,
            AuthenticateRequestQueue,
            RefreshAccessTokenQueue,
            GetSsoConfigurationQueue,
            UpdateSsoConfigurationQueue,
            ImportSsoConfigurationQueue,
            AddRefreshToken,
            AddResetToken,
            DeleteRefreshToken,
            DeleteResetToken,
            GetResetToken,
            GetRefreshToken,
            UpdateRefreshToken,
            NewUserQueue,
            UpdatedUserQueue,
            ResetPasswordQueue,
            ResetPasswordCompletedQueue,
            GetSmtpConfigQueue,
            UpdateSmtpConfigQueue,
            SendEmailNotificationQueue,
            GetNotificationsConfigQueue,
            UpdateNotificationsConfigQueue,
            FilePostProcessedQueue,
            TestSmtpConnectionQueue,
            RetrieveLogsQueue,
            AddLogQueue,
            ModifyExternalLoggerQueue,
            RetrieveExternalLoggersQueue,
            GetExternalLoggerQueue,
            ComputeChartDataApiQueue,
            LicenceDataApiQueue,
            TriggeredActionCompletedQueue,
            AddVPackStorageQueue,
            UpdateVPackStorageQueue,
            DeleteVPackStorageQueue,
            DeleteEmptyFolders,
            UpdatePasswordQueue,
            AuthenticateUserQueue,
            GetScanQueue,
            GetRemediations,
            AddRemediationQueue,
            UpdateRemediationQueue,
            DeleteRemediationQueue,
            DataReEncryptionAcknowledgementQueue,
            BeginReEncryptionQueue,
            ReEncryptAccountsQueue,
            PromoteAccountsQueue,
            RollbackAccountsQueue,
            ReEncryptApiKeysQueue,
            PromoteApiKeysQueue,
            RollbackApiKeysQueue,
            ReEncryptTokensQueue,
            PromoteTokensQueue,
            RollbackTokensQueue,
            ReEncryptSmtpQueue,
            PromoteSmtpQueue,
            RollbackSmtpQueue,
            ReEncryptLicenseQueue,
            PromoteLicenseQueue,
            RollbackLicenseQueue,
            ReEncryptSsoQueue,
            PromoteSsoQueue,
            RollbackSsoQueue,
            ReEncryptAccountWorkflowSnapshotsQueue,
            PromoteAccountWorkflowSnapshotsQueue,
            RollbackAccountWorkflowSnapshotsQueue,
            ReEncryptAccountRemediationsQueue,
            PromoteAccountRemediationsQueue,
            RollbackAccountRemediationsQueue,
            ReEncryptWorkflowSnapshotRemediationsQueue,
            PromoteWorkflowSnapshotRemediationsQueue,
            RollbackWorkflowSnapshotRemediationsQueue,
            ExternalNotificationQueue,
            AddScheduledJobQueue,
            ScheduledJobCompletionQueue,
            ExecuteScanCleanupJobQueue,
            ExecutorHeartbeatQueue,
            ExecuteObjectIdentityCleanupJobQueue,
            ExecuteFilePartitionCleanupJobQueue
        ];

        /// <summary>
        /// Routing-key prefixes, each ending in "_". All fourteen are used to build the patterns in
        /// NoPriorityWildCardQueues. They contain only letters and underscores, so inside a pattern
        /// they match literally.
        /// </summary>
        public const string CreateStorageEventRoutingKeyPrefix = "create_storage_";
        public const string EditStorageEventRoutingKeyPrefix = "edit_storage_";
        public const string VerifyStorageUniquenessEventRoutingKeyPrefix = "verify_storage_uniqueness_";
        public const string EnumerateStorageContentPrefix = "enumerate_storage_content_";
        public const string EnumerateAccountSourcesPrefix = "enumerate_account_sources_";
        /// <summary>
        /// This is also the start of ValidateStoragePartitionEventRoutingKeyPrefix, so any name
        /// fitting the partition pattern already fits "validate_storage_.*_queue".
        /// </summary>
        public const string ValidateStoragePrefix = "validate_storage_";
        public const string TestingStorageConnectionPrefix = "test_connection_storage_";
        public const string ValidateCredentialsRequestPrefix = "validate_credentials_request_";
        public const string ValidateStoragePartitionEventRoutingKeyPrefix = "validate_storage_partition_";
        public const string EnumerateAccountAvailableStorageUnitsPrefix = "enumerate_account_available_storage_units_";
        public const string ProcessAccountStorageUnitsEventPrefix = "process_account_storage_units_";
        public const string TriggeredActionStartRoutingKeyPrefix = "triggered_action_start_";
        public const string RefreshScanPoolPrefix = "refresh_scan_pool_";
        /// <summary>
        /// TestStoragesPrefix differs from TestingStorageConnectionPrefix. "test_storages_x_queue"
        /// fits only the former, "test_connection_storage_x_queue" only the latter.
        /// </summary>
        public const string TestStoragesPrefix = "test_storages_";
        
        /// <summary>
        /// Each pattern is a prefix, then ".*", then "_queue", in verbatim strings.
        /// "create_storage_ab12_queue" matches with ".*" taking "ab12". "create_storage__queue"
        /// matches with an empty middle. "create_storage_queue" does not, because no "_queue"
        /// follows the prefix's own underscore.
        /// </summary>
        private static readonly List<string> NoPriorityWildCardQueues =
        [
            $@"{RefreshScanPoolPrefix}.*{Queue}",
            $@"{CreateStorageEventRoutingKeyPrefix}.*{Queue}",
            $@"{EditStorageEventRoutingKeyPrefix}.*{Queue}",
            $@"{VerifyStorageUniquenessEventRoutingKeyPrefix}.*{Queue}",
            $@"{EnumerateStorageContentPrefix}.*{Queue}",
            $@"{EnumerateAccountSourcesPrefix}.*{Queue}",
            $@"{ValidateStoragePrefix}.*{Queue}",
            $@"{TestingStorageConnectionPrefix}.*{Queue}",
            $@"{ValidateCredentialsRequestPrefix}.*{Queue}",
            $@"{TestStoragesPrefix}.*{Queue}",
            $@"{ValidateStoragePartitionEventRoutingKeyPrefix}.*{Queue}",
            $@"{EnumerateAccountAvailableStorageUnitsPrefix}.*{Queue}",
            $@"{ProcessAccountStorageUnitsEventPrefix}.*{Queue}",
            $@"{TriggeredActionStartRoutingKeyPrefix}.*{Queue}"
        ];

        /// <summary>
        /// Tries the patterns in list order and stops at the first match, via Any. Regex.IsMatch is
        /// unanchored, so a pattern only has to occur somewhere in the name:
        /// "x_create_storage_a_queue_y" returns true. Each pattern gets a one-second limit, and a
        /// match that runs longer throws RegexMatchTimeoutException instead of returning false. A
        /// null name makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        internal static bool IsQueueNameMatchingWildcard(this string queueName) =>
            NoPriorityWildCardQueues.Any(pattern => Regex.IsMatch(queueName, pattern, RegexOptions.None, TimeSpan.FromSeconds(1)));

        /// <summary>
        /// Exact, case-sensitive lookup: "add_storage_queue" returns true, but "Add_Storage_Queue"
        /// and the empty string return false. A null name returns false, since the list holds no
        /// null entries.
        /// </summary>
        internal static bool IsQueueNameMatching(this string queueName) => NoPriorityQueues.Contains(queueName); 
    }
}
