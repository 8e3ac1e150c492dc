/*
 * Holds English message texts, most of which share a member name with a constant in
 * UiLocalizationKey; the pairing is by name only, since nothing in the code links a key to its
 * text. The texts cover the same outcomes: connectivity, API key, licence and privilege failures,
 * rate and scan limits, and certificate errors. Some names differ slightly from their key
 * counterparts, so any lookup by member name must allow for those differences.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
public static class UiLocalizationMessage
{
    /// <summary>
    /// Matches UiLocalizationKey.Success in meaning, though the two member names differ.
    /// </summary>
    public const string SuccessfulRequest = "Successful request";
    /// <summary>
    /// Despite the member name, the text covers three deployment kinds, not only the one the name
    /// mentions.
    /// </summary>
    public const string ResponseNotFromMdCore = "Failed to communicate with MetaDefender Core/Cloud/Distributed Cluster. The response received is not from MetaDefender Core/Cloud/Distributed Cluster. Please check your connection, proxy or anything else that can block the communication";
    public const string ScanInstanceUnreachable = "Scan instance is unreachable";
    public const string MissingMdCoreAdminPrivileges = "Invalid privileges. Please provide admin privileges to the user that owns the apikey";
    /// <summary>
    /// Spelled InvalidApikey here but InvalidApiKey in UiLocalizationKey, so code that matches the
    /// two classes by member name will not pair them.
    /// </summary>
    public const string InvalidApikey = "Invalid API Key for the Scan Instance";
    public const string MdCoreLicenseExpired = "The license for MetaDefender Core/Cloud/Distributed Cluster has expired. Please contact JALRIDEX for a new one";
    public const string FailedToValidateApiKey = "An error occured when trying to validate the API Key for the Scan Instance";
    public const string FailedToValidateLicense = "An error occured when trying to validate the license for MetaDefender Core/Cloud/Distributed Cluster";
    public const string AnErrorOccurred = "An error occurred";
    public const string FailedToInitiateScan = "Failed to initiate the scan.";
    public const string FailedGetObjectScanResult = "Failed to get the file scan result.";
    public const string FailedGetObjectSandboxScanResult = "Failed to get the file sandbox scan result.";
    public const string LicenseError = "Scan Instance license is invalid.";
    public const string TooManyRequests = "Scan Instance rate limit occurred.";
    public const string ScanInstanceThrottleLimitExceeded = "The Scan Instance is currently unavailable due to an excessive number of requests. Please try again later.";
    public const string ScanInstanceLimitExceeded = "The Scan Instance scan limit has been exceeded for the current API Key.";
    public const string ScanInstanceLimitReached = "The Scan Instance has reached its maximum number of concurrent scans for the current API Key.";
    public const string ScanInstanceTooManyConnections = "The Scan Instance has too many connections for the current API Key.";
    public const string ScanInstanceApiLimitAlreadyReached = "The Scan Instance API limit has already been reached for the current API Key.";
    /// <summary>
    /// The name starts with MDCloud here but with MdCloud in UiLocalizationKey.
    /// </summary>
    public const string MDCloudScanInstanceFailedToValidateTooManyRequests = "MD Cloud Scan Instance rate limit reached for current API Key";
    public const string MdCoreScanInstanceFailedToValidateTooManyRequests = "MD Core Scan Instance is currently unavailable due to an excessive number of requests";
    /// <summary>
    /// The six certificate texts below follow the same order as the Cert keys and TlsErrorCodes,
    /// with one text per code.
    /// </summary>
    public const string CertNameMismatch = "The certificate name does not match the requested host.";
    public const string CertIncompleteChain = "The certificate chain is incomplete. A required intermediate certificate is missing.";
    public const string CertUnknownCa = "The certificate was issued by an unknown or untrusted Certificate Authority (CA).";
    public const string CertRevoked = "The certificate has been revoked by the issuing Certificate Authority.";
    public const string CertTimeInvalid = "The certificate is either expired or not yet valid.";
    public const string CertSelfSigned = "The certificate is self-signed and not trusted.";
}
