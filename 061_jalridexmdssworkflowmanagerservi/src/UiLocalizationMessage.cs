/*
 * English message texts matched, mostly by constant name, to the keys in UiLocalizationKey, and
 * grouped into the same nested classes with Message in place of Key in the class names. The values
 * are plain literals with no prefix and no placeholders, so a text cannot carry an id or a count
 * supplied at run time. A few names differ from their key partners and one constant has no key at
 * all, so pair the two classes by reading both rather than by name alone.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service
{
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationMessage
    {

        /// <summary>
        /// Partner of UiLocalizationKey.Success, despite the different name.
        /// </summary>
        public const string Successful = "Successful request";
        public const string AnErrorOccurred = "An error occurred";
        /// <summary>
        /// This attribute applies to UiLocalizationMessageWorkflow below; the blank line between
        /// them does not detach it.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]

        public static class UiLocalizationMessageWorkflow
        {
            /// <summary>
            /// This text is identical to UiLocalizationMessageScanWorkflowSnapshot.NotFound, so the
            /// text alone does not show which lookup failed, though their keys differ.
            /// </summary>
            public const string NotFound = "We were unable to retrieve the workflow. It could not be found.";
            public const string ValidationFailedInvalidScanPoolId = "The workflow cannot be saved because the scan pool is not valid.";
            public const string ValidationFailedInvalidScanPoolInstances = "The workflow cannot be saved because the selected scan pool does not have any scan instances.";
            /// <summary>
            /// Covers both the initial and the failover pool in one text, whereas each pool has its
            /// own id and instance texts.
            /// </summary>
            public const string ValidationFailedInvalidScanPoolConfiguration = "We were unable to validate the provided Workflow. Not all the Scan Instances in the initial or failover Scan Pool could be validated.";
            public const string ValidationFailedInvalidFailOverScanPoolId = "The workflow cannot be saved because the failover scan pool is not valid.";
            public const string ValidationFailedInvalidFailOverScanPoolInstances = "The workflow cannot be saved because the failover scan pool does not have any scan instances.";
            public const string AddFailed = "We were unable to create the workflow.";
            public const string UpdateFailed = "We were unable to update the workflow.";
            /// <summary>
            /// Tells the caller that the update request named no fields to change.
            /// </summary>
            public const string MissUpdateFailed = "We couldn't update the workflow. Make sure you include the fields to be updated.";
            /// <summary>
            /// Points the user to assigning another default before deleting; it pairs with the
            /// DeleteFailedDefaultWorkflow key.
            /// </summary>
            public const string DeleteFailedDefaultWorkflow = "This is the default workflow and cannot be deleted. Please assign another workflow as default before proceeding.";
            public const string DeleteFailedLastWorkflow = "We were unable to delete the workflow because it is the last one.";
            public const string WorkflowWithScansInProgress = "Workflow is used by scans in progress.";
            public const string WorkflowWithScanSchedules = "Workflow is used by schedule scans.";
            public const string WorkflowWithRtpsInProgress = "Workflow is used by real time processing scans in progress.";
            public const string SetDefaultFailed = "We were unable to set the requested Workflow as default.";
            public const string SetDefaultFailedCurrentDefaultNotUnset = "We were unable to set the requested Workflow as default because the current default one could not be unset.";
            public const string ImportFailed = "We were unable to import the requested Workflow.";
            /// <summary>
            /// States both filter rules in one text: the minimum size must not exceed the maximum,
            /// and the minimum date must not be later than the maximum date. A new filter rule
            /// would need this text extended.
            /// </summary>
            public const string FiltersNotCorrectlyConfigured = "Filters are misconfigured. Ensure that the minimum size is not greater than the maximum, and that the minimum date is not later than the maximum date.";
            /// <summary>
            /// The Cloud text blames the API key's rate limit, and the Core text after it blames
            /// the volume of requests; they pair with the MdCloud and MdCore members of
            /// ScanInstanceType.
            /// </summary>
            public const string MdCloudScanInstanceFailedToValidateTooManyRequests = "MD Cloud Scan Instance rate limit reached for current API Key";
            public const string MdCoreScanInstanceFailedToValidateTooManyRequests = "MD Core Scan Instance is currently unavailable due to an excessive number of requests";
            public const string RemediationNotProvided = "The remediation to update was not provided";
            public const string RemediationUpdateFailed = "We were unable to update the requested workflow remediation.";
            public const string WorkflowSameMainAndFailoverPool = "The primary and failover pools must be distinct. Please select a different failover pool";
            public const string WorkflowRuleNotFound = "We were unable to retrieve the Workflow Rule. It could not be found.";
            /// <summary>
            /// The constant names scan interval days and DeepCdr, but the text speaks of identity
            /// scanning and DeepCDR.
            /// </summary>
            public const string ScanIntervalDaysNotAllowedWhenDeepCdrEnabled = "Identity scanning does not currently support DeepCDR.";
        }
        /// <summary>
        /// Applies to UiLocalizationMessageScanPool below, even though a blank line comes between
        /// them.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]

        public static class UiLocalizationMessageScanPool
        {
            public const string NotFound = "We were unable to retrieve the Scan Pool. It could not be found.";
            public const string ValidationFailedNameExists = "We were unable to validate the provided Scan Pool because one with the same name already exists.";
            public const string AddFailed = "We were unable to create the provided Scan Pool.";
            public const string AddFailedDefaultExists = "We were unable to create the provided Scan Pool because a default one already exists.";
            public const string UpdateFailed = "We were unable to update the requested Scan Pool.";
            /// <summary>
            /// Two delete refusals: the pool is the default one, or a Workflow still uses it.
            /// </summary>
            public const string DeleteFailedDefault = "We were unable to delete the requested Scan Pool because it is the default one.";
            public const string DeleteFailedInUse = "We were unable to delete the requested Scan Pool because it is used by a Workflow.";
            public const string ImportFailed = "We were unable to import the requested Scan Pool.";
        }
        /// <summary>
        /// Applies to UiLocalizationMessageScanInstance below, even though a blank line comes
        /// between them.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]

        public static class UiLocalizationMessageScanInstance
        {
            public const string NotFound = "We were unable to retrieve the Scan Instance. It could not be found.";
            public const string ValidationFailedInvalidScanPoolId = "We were unable to validate the provided Scan Instance because the provided Scan Pool ID is invalid.";
            public const string ValidationFailedConfigurationExists = "We were unable to validate the provided Scan Instance because the configuration already exists.";
            public const string ValidationFailedInvalidScanInstanceType = "We were unable to validate the provided Scan Instance because the type does not match the Scan Pool type.";
            public const string AddFailed = "We were unable to create the provided Scan Instance.";
            public const string UpdateFailed = "We were unable to update the requested Scan Instance.";
            /// <summary>
            /// The text refuses to delete the last Scan Instance left in a Scan Pool.
            /// </summary>
            public const string DeleteFailedLastInstanceInPool = "We were unable to delete the provided Scan Instance because it is the last one in the Scan Pool.";
            public const string ImportFailed = "We were unable to import the requested Scan Instance.";
            /// <summary>
            /// Named ValidationFailedInvalidEndpointUrl here but InvalidEndpointUrl among the keys;
            /// the text says the URL does not match the pool type.
            /// </summary>
            public const string ValidationFailedInvalidEndpointUrl = "We were unable to add the provided Scan Instance because the provided URL endpoint does not match the Scan Pool type.";
            /// <summary>
            /// Gives two possible causes in one message, a Community key or an expired key, and
            /// does not say which one applies.
            /// </summary>
            public const string ValidationFailedInvalidCloudApiKey = "We were unable to add the provided MD Cloud Scan Instance. The API Key may be a Community one or it may have expired. Please reach out to our sales team for assistance.";
            /// <summary>
            /// Spelled InvalidApikey here, while its key partner is InvalidApiKey; C# names are
            /// case-sensitive, so these are two different identifiers.
            /// </summary>
            public const string InvalidApikey = "Invalid API Key for the Scan Instance";
            public const string MissingRules = "Scan Instance is missing Rules that are used in Scan Pool's Workflows";
            public const string TechnologiesMismatch = "Scan Instance has mismatched supported technologies";
        }
        /// <summary>
        /// Applies to UiLocalizationMessageRemediation below, across the two blank lines.
        /// </summary>
        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]


        public static class UiLocalizationMessageRemediation
        {
            public const string NotFound = "We were unable to retrieve the Remediation. It could not be found.";
            public const string WorkflowIdIsRequired = "Workflow id is required";
            public const string FailedToAddRemediation = "Failed to add remediation";
            public const string FailedToDeleteRemediation = "Failed to delete remediation";
            public const string FailedToUpdate = "Failed to update remediation";
            public const string InvalidConfiguration = "Remediation configuration is invalid";
            /// <summary>
            /// States that source and destination storage must differ, and calls the same-storage
            /// case a circular dependency.
            /// </summary>
            public const string SameStorageNotAllowed = "The source and destination storage units must be different. Circular dependencies are not allowed.";
            public const string WorkflowNotFound = "The workflow could not be found";
            public const string DeepCdrNotEnabled = "Can not configure DeepCdr Remediation. Workflow technology DeepCdr is not enabled.";
            public const string RemediationAlreadyExists = "Remediation already exists for this workflow.";
            public const string RemediationIncompatibleWithDeleteEmptyFolders = "Remediation incompatible with delete empty folders.";
            public const string RemediationIncompatibleWithReplaceOriginalObject = "Remediation incompatible with replace original object.";
            /// <summary>
            /// The limit of five is written into the text, and nothing in this class ties it to a
            /// value in code, so the text must be edited by hand if the limit changes.
            /// </summary>
            public const string TooManyCopyMoveRemediations = "A workflow can have at most 5 copy/move remediations.";
            /// <summary>
            /// Says that at least one destination storage module is not enabled, without naming
            /// which one.
            /// </summary>
            public const string DestinationProtocolTypeNotEnabled = "At least one of this workflow's destination storage modules is not enabled";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationMessageScan
        {
            public const string NotFound = "We were unable to retrieve the Scan. It could not be found.";
            public const string AddFailed = "We were unable to create the provided Scan.";
            public const string AddFailedNameReserved = "We were unable to create the provided Scan because the name is reserved.";
            public const string AddFailedInvalidStorageId = "We were unable to create the provided Scan because the provided Storage ID is invalid.";
            public const string AddFailedInvalidWorkflowId = "We were unable to create the provided Scan because the provided Workflow ID is invalid.";
            public const string UpdateFailedInvalidWorkflowId = "We were unable to update the provided Scan because the provided Workflow ID is invalid.";
            public const string UpdateFailed = "We were unable to update the requested Scan.";
            /// <summary>
            /// The RTP creation texts split a failure into a generic case, an invalid storage id,
            /// an invalid workflow id, and a scan that already exists for the storage.
            /// </summary>
            public const string CreateRtpFailed = "We were unable to create RTP scan.";
            public const string CreateRtpFailedInvalidStorageId = "We were unable to create RTP scan because the provided Storage ID is invalid.";
            public const string CreateRtpFailedInvalidWorkflowId = "We were unable to create RTP scan because the provided Workflow ID is invalid.";
            public const string CreateRtpFailedScanAlreadyExists = "We were unable to create RTP scan because scan already exists for storage";
            public const string StartFailedInvalidStorageId = "We were unable to start the scan because the provided Storage ID is invalid.";
            public const string StartScanFailedProtocolTypeNotEnabled = "Failed to start scan. The requested storage type is not enabled.";
            public const string StartScanFailedStorageNotOperational = "Failed to start scan. The storage is not operational.";
            public const string StartScanFailedInvalidPartition = "Failed to start scan. The storage partition is not valid.";
            /// <summary>
            /// Tells the user to stop a running RTP scan before reconfiguring it.
            /// </summary>
            public const string ReconfigureRunningRtpNotAllowed = "Cannot reconfigure a running RTP scan. The scan must be stopped before reconfiguring.";
            public const string StartRtpScanFailedMaxRunningPollingRtpScansReached = "Failed to start RTP scan. The maximum number of running polling RTP scans has been reached.";
            public const string StartRtpScanFailedRtpScanNotFound = "Failed to start RTP scan. No existing RTP scan was found for the specified storage and partition.";
            public const string StartDateCannotBeInTheFuture = "The start date cannot be in the future.";
            /// <summary>
            /// The lower bound is the Unix epoch, written out in the text as a calendar date.
            /// </summary>
            public const string StartDateCannotBeBeforeEpoch = "The start date cannot be before January 1, 1970.";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationMessageScanWorkflowSnapshot
        {
            /// <summary>
            /// Matches UiLocalizationMessageWorkflow.NotFound word for word, although its key is
            /// REST_API_MSG_UNABLE_TO_GET_SCAN_SNAPSHOT_NOT_FOUND.
            /// </summary>
            public const string NotFound = "We were unable to retrieve the workflow. It could not be found.";
            /// <summary>
            /// Speaks of the provided workflow, although its key is
            /// REST_API_MSG_ADD_SCAN_SNAPSHOT_FAILED.
            /// </summary>
            public const string AddFailed = "We were unable to create the provided workflow.";
        }

        [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
        public static class UiLocalizationMessageScheduledScan
        {
            public const string NotFound = "We were unable to retrieve the Scheduled Scan. It could not be found.";
            /// <summary>
            /// This text and the next end without a full stop, unlike NotFound above.
            /// </summary>
            public const string FailedToCreate = "We were unable to create the scheduled scan";
            public const string FailedToDelete = "We were unable to delete the scheduled scan";
        }

        /// <summary>
        /// Has no constant of the same name in UiLocalizationKey; the text ends with the field name
        /// ScanId and holds no value for it.
        /// </summary>
        public const string NoScanWorkflowSnapshots = "No ScanWorkflowSnapshots were found for ScanId";
        /// <summary>
        /// Pairs with UiLocalizationKey.StorageNotFound, REST_API_MSG_NO_STORAGE; like the text
        /// above, it ends on a field name, StorageId, with no value.
        /// </summary>
        public const string StorageNotFound = "No Storage was found by StorageId";
        /// <summary>
        /// Pairs with UiLocalizationKey.OperationCancelled.
        /// </summary>
        public const string OperationCancelled = "Operation was cancelled.";
    }
}
