/*
 * English texts that go with the localization keys. They are const strings, so they can be used in
 * attributes and are concatenated at compile time. Top-level texts cover general outcomes, and
 * nested classes hold the scan-instance and scan-pool texts. Most texts share a member name with
 * their key. Long texts are split with + but still compile to a single constant.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for UiLocalization static classes")]
internal static class UiLocalizationMessage
{
    /// <summary>
    /// This text goes with the Success key, although the member names differ.
    /// </summary>
    public const string Successful = "Successful request";
    public const string AnErrorOccurred = "An error occurred";
    public const string NoScanWorkflowSnapshots = "No ScanWorkflowSnapshots were found for ScanId";
    public const string StorageNotFound = "No Storage was found by StorageId";

    /// <summary>
    /// General cancellation text, paired with the OperationCancelled key.
    /// </summary>
    public const string OperationCancelled = "Operation was cancelled.";

    /// <summary>
    /// Scan-instance texts; most share a member name with their key, so a change to a text's
    /// meaning should go together with its key.
    /// </summary>
    public static class UiLocalizationMessageScanInstance
    {
        public const string NotFound = "We were unable to retrieve the Scan Instance. It could not be found.";
        public const string ValidationFailedInvalidScanPoolId = "We were unable to validate the provided Scan Instance because the provided Scan Pool ID is invalid.";
        public const string ValidationFailedConfigurationExists = "We were unable to validate the provided Scan Instance because the configuration already exists.";
        /// <summary>
        /// The split literal joins into one sentence; the continuation must keep its leading space
        /// or the words run together.
        /// </summary>
        public const string ValidationFailedInvalidScanInstanceType = "We were unable to validate the provided Scan Instance because the type does not" +
            " match the Scan Pool type.";
        public const string AddFailed = "We were unable to create the provided Scan Instance.";
        public const string UpdateFailed = "We were unable to update the requested Scan Instance.";
        public const string DeleteFailedLastInstanceInPool = "We were unable to delete the provided Scan Instance because it is the last one in the Scan Pool.";
        public const string ImportFailed = "We were unable to import the requested Scan Instance.";
        /// <summary>
        /// This text goes with the key member InvalidEndpointUrl; as above, the leading space on
        /// the continuation keeps the joined sentence intact.
        /// </summary>
        public const string ValidationFailedInvalidEndpointUrl = "We were unable to add the provided Scan Instance because the provided URL endpoint does not match" +
            " the Scan Pool type.";
        public const string ValidationFailedInvalidCloudApiKey = "We were unable to add the provided MD Cloud Scan Instance. The API Key may be a Community one or it may" +
            " have expired. Please reach out to our sales team for assistance.";
        public const string InvalidApikey = "Invalid API Key for the Scan Instance";
        public const string MissingRules = "Scan Instance is missing Rules that are used in Scan Pool's Workflows";
        public const string TechnologiesMismatch = "Scan Instance has mismatched supported technologies";
    }

    /// <summary>
    /// Scan-pool texts, matching the scan-pool keys one for one by member name.
    /// </summary>
    public static class UiLocalizationMessageScanPool
    {
        public const string NotFound = "We were unable to retrieve the Scan Pool. It could not be found.";
        public const string ValidationFailedNameExists = "We were unable to validate the provided Scan Pool because one with the same name already exists.";
        public const string AddFailed = "We were unable to create the provided Scan Pool.";
        public const string AddFailedDefaultExists = "We were unable to create the provided Scan Pool because a default one already exists.";
        public const string UpdateFailed = "We were unable to update the requested Scan Pool.";
        public const string DeleteFailedDefault = "We were unable to delete the requested Scan Pool because it is the default one.";
        public const string DeleteFailedInUse = "We were unable to delete the requested Scan Pool because it is used by a Workflow.";
        public const string ImportFailed = "We were unable to import the requested Scan Pool.";
    }
}
