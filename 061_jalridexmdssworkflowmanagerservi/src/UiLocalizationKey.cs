/*
 * String constants that serve as lookup keys for user-facing messages, grouped into nested classes
 * by the object they concern. Each value joins the private prefix to an upper-case suffix, so
 * every key here begins REST_API_MSG_. Most constants have a partner of the same name in
 * UiLocalizationMessage that holds the English text, and the two classes need to stay in step when
 * a key is added or renamed. The string value, not the constant's name, is the key: renaming a
 * constant leaves the key unchanged, while editing the string changes it.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// Coverage tools skip this class because it holds only constants; each nested class carries
    /// its own copy of the attribute.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationKey
    {
        /// <summary>
        /// Although this is private, every nested class below can read it, because nested types can
        /// see their container's private members. It is the only non-public constant here and
        /// serves only as a prefix, never as a key of its own.
        /// </summary>
        private const string RestApiMsg = "REST_API_MSG_";
        /// <summary>
        /// Resolves to REST_API_MSG_SUCCESS; its text partner is UiLocalizationMessage.Successful,
        /// whose name is different.
        /// </summary>
        public const string Success = RestApiMsg + "SUCCESS";
        /// <summary>
        /// Resolves to REST_API_MSG_AN_ERROR_OCCURRED and pairs by name with
        /// UiLocalizationMessage.AnErrorOccurred.
        /// </summary>
        public const string AnErrorOccurred = RestApiMsg + "AN_ERROR_OCCURRED";
        /// <summary>
        /// The nested classes are declared public but can be reached only inside this assembly,
        /// because the class that encloses them is internal.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyWorkflow
        {
            /// <summary>
            /// The names in this group say Workflow, but the values say SCAN_CONFIGURATION; for
            /// example, NotFound resolves to
            /// REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND";
            public const string ValidationFailedInvalidScanPoolId = RestApiMsg + "VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_SCAN_POOL_ID";
            /// <summary>
            /// The value ends in SCAN_POOL_NO_INSTANCES; its partner text says the selected pool
            /// has no scan instances.
            /// </summary>
            public const string ValidationFailedInvalidScanPoolInstances = RestApiMsg + "VALIDATE_SCAN_CONFIGURATION_FAILED_SCAN_POOL_NO_INSTANCES";
            public const string ValidationFailedInvalidScanPoolConfiguration = RestApiMsg + "VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_SCAN_POOL";
            /// <summary>
            /// The two failover keys mirror the two main-pool keys above, with FAILOVER inserted
            /// before SCAN_POOL in each value.
            /// </summary>
            public const string ValidationFailedInvalidFailOverScanPoolId = RestApiMsg + "VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_FAILOVER_SCAN_POOL_ID";
            public const string ValidationFailedInvalidFailOverScanPoolInstances = RestApiMsg + "VALIDATE_SCAN_CONFIGURATION_FAILED_FAILOVER_SCAN_POOL_NO_INSTANCES";
            public const string AddFailed = RestApiMsg + "ADD_SCAN_CONFIGURATION_FAILED";
            public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_CONFIGURATION_FAILED";
            /// <summary>
            /// According to its partner text, this is the key for an update request that names no
            /// fields to change.
            /// </summary>
            public const string MissUpdateFailed = RestApiMsg + "MISS_UPDATE_SCAN_CONFIGURATION_FAILED";
            /// <summary>
            /// Two separate delete refusals: this one for the default workflow, and the next for
            /// the last remaining workflow.
            /// </summary>
            public const string DeleteFailedDefaultWorkflow = RestApiMsg + "DELETE_SCAN_CONFIGURATION_FAILED_DEFAULT_SCAN_CONFIGURATION";
            public const string DeleteFailedLastWorkflow = RestApiMsg + "DELETE_SCAN_CONFIGURATION_FAILED_LAST_SCAN_CONFIGURATION";
            /// <summary>
            /// These three keys report that a workflow is still used by scans in progress, by
            /// scheduled scans, or by real time processing scans in progress.
            /// </summary>
            public const string WorkflowWithScansInProgress = RestApiMsg + "WORKFLOW_WITH_SCANS_IN_PROGRESS";
            public const string WorkflowWithScanSchedules = RestApiMsg + "WORKFLOW_WITH_SCAN_SCHEDULES";
            public const string WorkflowWithRtpsInProgress = RestApiMsg + "WORKFLOW_WITH_RTPS_IN_PROGRESS";
            public const string SetDefaultFailed = RestApiMsg + "SET_DEFAULT_SCAN_CONFIGURATION_FAILED";
            /// <summary>
            /// This key is distinct from SetDefaultFailed: its partner text says the current
            /// default could not be unset first.
            /// </summary>
            public const string SetDefaultFailedCurrentDefaultNotUnset = RestApiMsg + "SET_DEFAULT_SCAN_CONFIGURATION_FAILED_DEFAULT_NOT_UNSET";
            public const string ImportFailed = RestApiMsg + "IMPORT_SCAN_CONFIGURATION_FAILED";
            public const string FiltersNotCorrectlyConfigured = RestApiMsg + "FILTERS_NOT_CORRECTLY_CONFIGURED";
            /// <summary>
            /// There is one rate-limit key for each ScanInstanceType member, MdCloud and MdCore,
            /// and each has its own text.
            /// </summary>
            public const string MdCloudScanInstanceFailedToValidateTooManyRequests = RestApiMsg + "MD_CLOUD_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS";
            public const string MdCoreScanInstanceFailedToValidateTooManyRequests = RestApiMsg + "MD_CORE_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS";
            public const string RemediationNotProvided = RestApiMsg + "REMEDIATION_NOT_PROVIDED";
            public const string RemediationUpdateFailed = RestApiMsg + "REMEDIATION_UPDATE_FAILED";
            public const string WorkflowSameMainAndFailoverPool = RestApiMsg + "WORKFLOW_SAME_MAIN_FAILOVER_POOL";
            public const string WorkflowRuleNotFound = RestApiMsg + "WORKFLOW_RULE_NOT_FOUND";
            /// <summary>
            /// The value shortens DEEP_CDR to CDR, giving
            /// REST_API_MSG_SCAN_INTERVAL_DAYS_NOT_ALLOWED_WHEN_CDR_ENABLED.
            /// </summary>
            public const string ScanIntervalDaysNotAllowedWhenDeepCdrEnabled = RestApiMsg + "SCAN_INTERVAL_DAYS_NOT_ALLOWED_WHEN_CDR_ENABLED";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyScanPool
        {
            /// <summary>
            /// The values here say SCAN_POOL, matching the constant names, so NotFound resolves to
            /// REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND, a different key from the workflow
            /// NotFound.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_POOL_NOT_FOUND";
            public const string ValidationFailedNameExists = RestApiMsg + "VALIDATE_SCAN_POOL_FAILED_NAME_EXISTS";
            public const string AddFailed = RestApiMsg + "ADD_SCAN_POOL_FAILED";
            /// <summary>
            /// Its partner text refuses to create a pool because a default pool already exists.
            /// </summary>
            public const string AddFailedDefaultExists = RestApiMsg + "ADD_SCAN_POOL_FAILED_DEFAULT_EXISTS";
            public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_POOL_FAILED";
            public const string DeleteFailedDefault = RestApiMsg + "DELETE_SCAN_POOL_FAILED_DEFAULT";
            public const string DeleteFailedInUse = RestApiMsg + "DELETE_SCAN_POOL_FAILED_IN_USE";
            public const string ImportFailed = RestApiMsg + "IMPORT_SCAN_POOL_FAILED";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyScanInstance
        {
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND";
            public const string ValidationFailedInvalidScanPoolId = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_INVALID_SCAN_POOL_ID";
            public const string ValidationFailedConfigurationExists = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_CONFIGURATION_EXISTS";
            /// <summary>
            /// The constant name says ScanInstanceType, while the value ends in
            /// SCAN_POOL_TYPE_MISMATCH; the partner text says the instance type must match the pool
            /// type.
            /// </summary>
            public const string ValidationFailedInvalidScanInstanceType = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_SCAN_POOL_TYPE_MISMATCH";
            public const string AddFailed = RestApiMsg + "ADD_SCAN_INSTANCE_FAILED";
            public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_INSTANCE_FAILED";
            public const string DeleteFailedLastInstanceInPool = RestApiMsg + "DELETE_SCAN_INSTANCE_FAILED_LAST_IN_SCAN_POOL";
            public const string ImportFailed = RestApiMsg + "IMPORT_SCAN_INSTANCE_FAILED";
            /// <summary>
            /// In UiLocalizationMessageScanInstance the partner is named
            /// ValidationFailedInvalidEndpointUrl, so the two names differ here.
            /// </summary>
            public const string InvalidEndpointUrl = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_INVALID_ENDPOINT_URL";
            /// <summary>
            /// The value ends in INVALID_MDCLOUD_API_FREE_KEY_NOT_SUPPORTED, which is narrower than
            /// the constant name InvalidCloudApiKey.
            /// </summary>
            public const string ValidationFailedInvalidCloudApiKey = RestApiMsg + "INVALID_MDCLOUD_API_FREE_KEY_NOT_SUPPORTED";
            /// <summary>
            /// The text partner is spelled InvalidApikey with a lower-case k, and the two names are
            /// distinct identifiers.
            /// </summary>
            public const string InvalidApiKey = RestApiMsg + "SCAN_INSTANCE_INVALID_API_KEY";
            public const string MissingRules = RestApiMsg + "SCAN_INSTANCE_MISSING_RULES";
            public const string TechnologiesMismatch = RestApiMsg + "TECHNOLOGIES_MISMATCHED";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyRemediation
        {
            /// <summary>
            /// NotFound resolves to REST_API_MSG_UNABLE_TO_GET_REMEDIATION_NOT_FOUND.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_REMEDIATION_NOT_FOUND";
            public const string WorkflowIdIsRequired = RestApiMsg + "WORKFLOW_ID_IS_REQUIRED";
            public const string FailedToAddRemediation = RestApiMsg + "FAILED_TO_ADD_REMEDIATION";
            public const string FailedToDeleteRemediation = RestApiMsg + "FAILED_TO_DELETE_REMEDIATION";
            public const string FailedToUpdate = RestApiMsg + "FAILED_TO_UPDATE_REMEDIATION";
            public const string InvalidConfiguration = RestApiMsg + "INVALID_REMEDIATION_CONFIGURATION";
            public const string SameStorageNotAllowed = RestApiMsg + "SAME_STORAGE_NOT_ALLOWED";
            /// <summary>
            /// Resolves to REST_API_MSG_FAILED_WORKFLOW_NOT_FOUND, which is a different key from
            /// UiLocalizationKeyWorkflow.NotFound.
            /// </summary>
            public const string WorkflowNotFound = RestApiMsg + "FAILED_WORKFLOW_NOT_FOUND";
            public const string DeepCdrNotEnabled = RestApiMsg + "DEEP_CDR_NOT_ENABLED";
            /// <summary>
            /// This value carries no group word and resolves only to REST_API_MSG_ALREADY_EXISTS,
            /// so the key alone does not show that it concerns remediations.
            /// </summary>
            public const string RemediationAlreadyExists = RestApiMsg + "ALREADY_EXISTS";
            public const string RemediationIncompatibleWithDeleteEmptyFolders = RestApiMsg + "INCOMPATIBLE_WITH_DELETE_EMPTY_FOLDERS";
            public const string RemediationIncompatibleWithReplaceOriginalObject = RestApiMsg + "INCOMPATIBLE_WITH_REPLACE_ORIGINAL_OBJECT";
            /// <summary>
            /// The limit itself appears only in the partner text, not in this key.
            /// </summary>
            public const string TooManyCopyMoveRemediations = RestApiMsg + "TOO_MANY_COPY_MOVE_REMEDIATIONS";
            public const string DestinationProtocolTypeNotEnabled = RestApiMsg + "DESTINATION_PROTOCOL_TYPE_NOT_ENABLED";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyScan
        {
            /// <summary>
            /// NotFound resolves to REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_NOT_FOUND";
            public const string AddFailed = RestApiMsg + "ADD_SCAN_FAILED";
            public const string AddFailedNameReserved = RestApiMsg + "ADD_SCAN_FAILED_NAME_RESERVED";
            public const string AddFailedInvalidStorageId = RestApiMsg + "ADD_SCAN_FAILED_INVALID_STORAGE_ID";
            /// <summary>
            /// This key and the next say SCAN_CONFIGURATION_ID in their values where the constant
            /// names say WorkflowId.
            /// </summary>
            public const string AddFailedInvalidWorkflowId = RestApiMsg + "ADD_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID";
            public const string UpdateFailedInvalidWorkflowId = RestApiMsg + "UPDATE_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID";
            public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_FAILED";
            /// <summary>
            /// The four RTP creation keys distinguish a generic failure, a bad storage id, a bad
            /// workflow id, and a scan that already exists for the storage.
            /// </summary>
            public const string CreateRtpFailed = RestApiMsg + "CREATE_RTP_SCAN_FAILED";
            public const string CreateRtpFailedInvalidStorageId = RestApiMsg + "CREATE_RTP_SCAN_FAILED_INVALID_STORAGE_ID";
            public const string CreateRtpFailedInvalidWorkflowId = RestApiMsg + "CREATE_RTP_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID";
            public const string CreateRtpFailedScanAlreadyExists = RestApiMsg + "CREATE_RTP_SCAN_FAILED_SCAN_ALREADY_EXISTS";
            public const string StartFailedInvalidStorageId = RestApiMsg + "START_SCAN_FAILED_INVALID_STORAGE_ID";
            /// <summary>
            /// Resolves to REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED, which has no
            /// START_SCAN in it, unlike its neighbours.
            /// </summary>
            public const string StartScanFailedProtocolTypeNotEnabled = RestApiMsg + "FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED";
            public const string StartScanFailedStorageNotOperational = RestApiMsg + "START_SCAN_FAILED_STORAGE_NOT_OPERATIONAL";
            public const string StartScanFailedInvalidPartition = RestApiMsg + "START_SCAN_FAILED_INVALID_PARTITION";
            public const string ReconfigureRunningRtpNotAllowed = RestApiMsg + "CANNOT_RECONFIGURE_RUNNING_RTP_SCAN";
            /// <summary>
            /// Its partner text says the cap on running polling RTP scans has been reached.
            /// </summary>
            public const string StartRtpScanFailedMaxRunningPollingRtpScansReached = RestApiMsg + "START_RTP_SCAN_FAILED_MAX_RUNNING_POLLING_RTP_SCANS_REACHED";
            public const string StartRtpScanFailedRtpScanNotFound = RestApiMsg + "START_RTP_SCAN_FAILED_RTP_SCAN_NOT_FOUND";
            /// <summary>
            /// Two bound keys for a start date: one for a date later than now, and one for a date
            /// before the Unix epoch.
            /// </summary>
            public const string StartDateCannotBeInTheFuture = RestApiMsg + "START_DATE_CANNOT_BE_IN_THE_FUTURE";
            public const string StartDateCannotBeBeforeEpoch = RestApiMsg + "START_DATE_CANNOT_BE_BEFORE_EPOCH";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyScanWorkflowSnapshot
        {
            /// <summary>
            /// Snapshot keys say SCAN_SNAPSHOT in their values, though their partner texts speak of
            /// a workflow.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_SNAPSHOT_NOT_FOUND";
            public const string AddFailed = RestApiMsg + "ADD_SCAN_SNAPSHOT_FAILED";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationKeyScheduledScan
        {
            /// <summary>
            /// All three values begin UNABLE_TO_, including the create and delete failures.
            /// </summary>
            public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCHEDULED_SCAN_NOT_FOUND";
            public const string FailedToCreate = RestApiMsg + "UNABLE_TO_CREATE_SCHEDULED_SCAN";
            public const string FailedToDelete = RestApiMsg + "UNABLE_TO_DELETE_SCHEDULED_SCAN";
        }

        /// <summary>
        /// Resolves to REST_API_MSG_NO_STORAGE; this key and OperationCancelled sit at the top
        /// level and belong to no group.
        /// </summary>
        public const string StorageNotFound = RestApiMsg + "NO_STORAGE";
        public const string OperationCancelled = RestApiMsg + "OPERATION_CANCELLED";
    }
}
