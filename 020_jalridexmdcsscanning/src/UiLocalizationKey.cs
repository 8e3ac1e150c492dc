/*
 * Holds string keys, named as localization keys, for the outcomes of scan instance calls: success,
 * connectivity, API key, licence and privilege failures, rate and scan limits, and certificate
 * errors. Nearly all keys begin with REST_API_MSG_, which is spelled out literally in most of them
 * and composed from the private prefix constant for the certificate group. Because these are
 * const, their values are copied into calling code at compile time, so changing one requires
 * rebuilding its callers.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
public static class UiLocalizationKey
{
    /// <summary>
    /// Only the certificate keys below use this constant; the other keys repeat its text literally,
    /// so changing it alters just those six values.
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";
    public const string Success = "REST_API_MSG_SUCCESS";
    public const string ResponseNotFromMdCore = "REST_API_MSG_RESPONSE_NOT_FROM_MD_CORE";
    public const string ScanInstanceUnreachable = "REST_API_MSG_SCAN_INSTANCE_UNREACHABLE";
    public const string MissingMdCoreAdminPrivileges = "REST_API_MSG_MDCORE_USER_MISSING_ADMIN_PRIVILEGES";
    public const string InvalidApiKey = "REST_API_MSG_SCAN_INSTANCE_INVALID_API_KEY";
    public const string FailedToValidateApiKey = "REST_API_MSG_SCAN_INSTANCE_FAILED_TO_VALIDATE_API_KEY";
    public const string MdCoreLicenseExpired = "REST_API_MSG_MDCORE_LICENSE_EXPIRED";
    public const string FailedToValidateLicense = "REST_API_MSG_MDCORE_FAILED_TO_VALIDATE_LICENSE";
    public const string AnErrorOccurred = "REST_API_MSG_AN_ERROR_OCCURRED";
    public const string FailedToInitiateScan = "REST_API_MSG_FAILED_TO_INITIATE_SCAN";
    public const string FailedGetObjectScanResult = "REST_API_MSG_FAILED_GET_OBJECT_SCAN_RESULT";
    public const string FailedGetObjectSandboxScanResult = "REST_API_MSG_FAILED_GET_OBJECT_SANDBOX_SCAN_RESULT";
    public const string TooManyRequests = "REST_API_MSG_TOO_MANY_REQUESTS";
    public const string LicenseError = "REST_API_MSG_LICENSE_ERROR";
    /// <summary>
    /// Unlike its neighbours this key has no REST_API_MSG_ prefix, so its value is the bare string
    /// ALREADY_CANCELLED.
    /// </summary>
    public const string LocalAlreadyCancelled = "ALREADY_CANCELLED";
    public const string MaxCoreFileSizeExceeded = "REST_API_MSG_MAX_CORE_FILE_SIZE_EXCEEDED";
    public const string ScanInstanceThrottleLimitExceeded = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED";
    /// <summary>
    /// A separate key that differs from the one above only by its _NO_RETRY suffix.
    /// </summary>
    public const string ScanInstanceThrottleLimitExceededNoRetry = "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED_NO_RETRY";
    public const string ScanInstanceLimitExceeded = "REST_API_MSG_SCAN_INSTANCE_LIMIT_EXCEEDED";
    public const string ScanInstanceLimitReached = "REST_API_MSG_SCAN_INSTANCE_LIMIT_REACHED";
    public const string ScanInstanceApiLimitAlreadyReached = "REST_API_MSG_SCAN_INSTANCE_API_LIMIT_ALREADY_REACHED";
    public const string ScanInstanceTooManyConnections = "REST_API_MSG_SCAN_INSTANCE_TOO_MANY_CONNECTIONS";
    public const string MdCloudScanInstanceFailedToValidateTooManyRequests = "REST_API_MSG_MD_CLOUD_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS";
    public const string MdCoreScanInstanceFailedToValidateTooManyRequests = "REST_API_MSG_MD_CORE_VALIDATE_SCAN_CONFIGURATION_FAILED_TOO_MANY_REQUESTS";

    // Connectivity TLS error keys
    public const string CertNameMismatch = $"{RestApiMsg}CERT_NAME_MISMATCH";
    /// <summary>
    /// Each certificate value is a constant interpolated string, so this one equals
    /// REST_API_MSG_CERT_INCOMPLETE_CHAIN at compile time, matching the suffix in TlsErrorCodes.
    /// </summary>
    public const string CertIncompleteChain = $"{RestApiMsg}CERT_INCOMPLETE_CHAIN";
    public const string CertUnknownCa = $"{RestApiMsg}CERT_UNKNOWN_CA";
    public const string CertRevoked = $"{RestApiMsg}CERT_REVOKED";
    public const string CertTimeInvalid = $"{RestApiMsg}CERT_TIME_INVALID";
    public const string CertSelfSigned = $"{RestApiMsg}CERT_SELF_SIGNED";

    /// <summary>
    /// Like ALREADY_CANCELLED, this key has no prefix, and it is not part of the certificate group
    /// above.
    /// </summary>
    public const string LocalAlreadyFailed = "ALREADY_FAILED";
}
