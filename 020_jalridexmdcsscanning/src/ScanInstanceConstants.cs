/*
 * Holds shared path segments, header names and default values for calls to scan instances. Two
 * helpers build the API-key-limit cache key and choose the engine-status path for the instance
 * kind.
 */
namespace jalridex.mdcs.scanning;

public static class ScanInstanceConstants
{
    public const string FileApiEndpoint = "file";
    public const string SandboxApiEndpoint = "sandbox";
    public const string BlockedLeavesSubPath = "blocked-leaves";
    public const string HasPackageSubPath = "sbom/has-package";
    public const string ApiKeyHeader = "apikey";
    public const string SandboxHeader = "sandbox";
    public const string DefaultSandboxValue = "windows10";
    public const string SandboxRule = "sandbox";
    public const string UserAgentHeader = "user_agent";
    public const string RuleHeader = "rule";
    public const string FileNameHeader = "filename";
    public const string EngineStat = "engine_stat";
    public const string EngineStatTrueValue = "1";
    /// <summary>
    /// Unlike the other paths, this one starts with a slash and carries its own query string.
    /// </summary>
    public const string Readyz = "/readyz?verbose=true";
    public const string StatNodes = "stat/nodes";

    public const string PasswordsHeader = "archivepwd";
    public const string PrivateProcessingHeader = "privateprocessing";
    public const string DefaultUserAgent = "mdss";
    public const string StorageIdHeader = "storage_id";
    public const string StorageNameHeader = "storage_name";
    public const string StorageOriginHeader = "storage_origin";

    /// <summary>
    /// Example: scanId s1 and scanInstanceId i2 give ScanInstanceApiKeyLimit_s1_i2.
    /// </summary>
    public static string GetScanInstanceApiKeyLimitCacheKey(string scanId, string scanInstanceId) => $"ScanInstanceApiKeyLimit_{scanId}_{scanInstanceId}";
    /// <summary>
    /// MdCloud uses status/engines and Core uses stat/packages, so callers pass the instance kind
    /// rather than build the path themselves.
    /// </summary>
    public static string GetEngineStatusEndpoint(bool isMdCloud) => isMdCloud ? "status/engines" : "stat/packages";
}
