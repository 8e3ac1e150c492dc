/*
 * Localization keys returned to the user interface. Each key is built at compile time by adding an
 * uppercase identifier to a shared prefix. General keys sit at the top level, and nested classes
 * group the keys for scan instances and scan pools. Most keys have a counterpart English text in
 * the message class.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// The class is excluded from coverage measurement, so these constants need no tests.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for UiLocalization static classes")]
internal static class UiLocalizationKey
{
    /// <summary>
    /// Because both the prefix and the keys are const, concatenation happens at compile time, and
    /// the results stay usable in attributes and switch cases.
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";

    public const string Success = RestApiMsg + "SUCCESS";
    public const string AnErrorOccurred = RestApiMsg + "AN_ERROR_OCCURRED";
    public const string StorageNotFound = RestApiMsg + "NO_STORAGE";

    public const string OperationCancelled = RestApiMsg + "OPERATION_CANCELLED";

    /// <summary>
    /// Keys reported by scan-instance validation and by the add, update, delete and import
    /// operations.
    /// </summary>
    public static class UiLocalizationKeyScanInstance
    {
        public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND";
        public const string ValidationFailedInvalidScanPoolId = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_INVALID_SCAN_POOL_ID";
        public const string ValidationFailedConfigurationExists = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_CONFIGURATION_EXISTS";
        public const string ValidationFailedInvalidScanInstanceType = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_SCAN_POOL_TYPE_MISMATCH";
        public const string AddFailed = RestApiMsg + "ADD_SCAN_INSTANCE_FAILED";
        public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_INSTANCE_FAILED";
        public const string DeleteFailedLastInstanceInPool = RestApiMsg + "DELETE_SCAN_INSTANCE_FAILED_LAST_IN_SCAN_POOL";
        public const string ImportFailed = RestApiMsg + "IMPORT_SCAN_INSTANCE_FAILED";
        public const string InvalidEndpointUrl = RestApiMsg + "VALIDATE_SCAN_INSTANCE_FAILED_INVALID_ENDPOINT_URL";
        public const string ValidationFailedInvalidCloudApiKey = RestApiMsg + "INVALID_MDCLOUD_API_FREE_KEY_NOT_SUPPORTED";
        public const string InvalidApiKey = RestApiMsg + "SCAN_INSTANCE_INVALID_API_KEY";
        public const string MissingRules = RestApiMsg + "SCAN_INSTANCE_MISSING_RULES";


    }

    /// <summary>
    /// Keys reported by scan-pool validation and operations, including refusals to add a second
    /// default pool and to delete the default pool or a pool in use.
    /// </summary>
    public static class UiLocalizationKeyScanPool
    {
        public const string NotFound = RestApiMsg + "UNABLE_TO_GET_SCAN_POOL_NOT_FOUND";
        public const string ValidationFailedNameExists = RestApiMsg + "VALIDATE_SCAN_POOL_FAILED_NAME_EXISTS";
        public const string AddFailed = RestApiMsg + "ADD_SCAN_POOL_FAILED";
        public const string AddFailedDefaultExists = RestApiMsg + "ADD_SCAN_POOL_FAILED_DEFAULT_EXISTS";
        public const string UpdateFailed = RestApiMsg + "UPDATE_SCAN_POOL_FAILED";
        public const string DeleteFailedDefault = RestApiMsg + "DELETE_SCAN_POOL_FAILED_DEFAULT";
        public const string DeleteFailedInUse = RestApiMsg + "DELETE_SCAN_POOL_FAILED_IN_USE";
        public const string ImportFailed = RestApiMsg + "IMPORT_SCAN_POOL_FAILED";
    }
}
