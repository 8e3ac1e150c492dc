/*
 * Loads the scanning service's settings from process environment variables once, in the static
 * constructor, and exposes them as read-only static properties. Each setting pairs a private
 * variable-name constant with a default constant. A private getter reads the variable and returns
 * the default when the value is blank or does not parse, and some integer getters also fall back
 * when the value is out of range. Certificate validation and development detection are parsed
 * inline in the constructor. Values are captured at type initialization, so changing a variable
 * after any property is first read has no effect for the rest of the process.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

[ExcludeFromCodeCoverage(Justification = 
    "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
public static class EnvironmentVariable
{
    private const string ExperimentalMetadataHashLookupScanningEnvName = "EXPERIMENTAL_METADATA_HASH_LOOKUP_SCANNING";
    private const string PollyRetryTimeEnvName = "POLLY_RETRY_TIME";
    private const string ScanningRetryCountEnvName = "SCANNING_RETRY_COUNT";
    private const string ScanInstanceQueueThresholdEnvName = "SCAN_INSTANCE_QUEUE_THRESHOLD";
    private const string RequeueRetryCounterEnvName = "REQUEUE_RETRY_COUNT";
    private const string RequeueTimePerRetrySecondsEnvName = "REQUEUE_TIME_PER_RETRY_SECONDS";
    private const string RequeueHealthyInstancesPercentEnvName = "REQUEUE_HEALTHY_INSTANCES_PERCENT";
    private const string RateLimitTimePerRetrySecondsEnvName = "RATE_LIMIT_TIME_PER_RETRY_SECONDS";
    private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
    private const string StoreArchiveScanResultsEnvName = "STORE_ARCHIVE_SCAN_RESULTS";
    private const string MaxConcurrentArchiveFetchesEnvName = "ARCHIVE_FETCH_CONCURRENCY";
    private const string WaitForArchiveCompletionEnvName = "SCAN_WAITS_FOR_ARCHIVE_COMPLETION";
    private const string ArchivePendingCacheExpirationHoursEnvName = "ARCHIVE_PENDING_CACHE_EXPIRATION_HOURS";
    /// <summary>
    /// The value of this variable is read as a whole number of minutes, not seconds; see
    /// GetScanInstanceUnavailableTime.
    /// </summary>
    private const string ScanInstanceUnavailableTimeEnv = "LOAD_BALANCER_MD_CORE_UNAVAILABLE_TIME";
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";
    private const string ArchiveNodeCompletionRetryDelaySecondsEnvName = "ARCHIVE_NODE_COMPLETION_RETRY_DELAY_SECONDS";
    private const string ArchivePerformanceModeEnvName = "ARCHIVE_PERFORMANCE_MODE";
    private const string ArchiveHandoffMaxNodesEnvName = "ARCHIVE_HANDOFF_MAX_NODES";
    private const string MdCoreCertificateValidationTypeEnvName = "MD_CORE_CERTIFICATE_VALIDATION";
    /// <summary>
    /// Default for the POLLY_RETRY_TIME variable, in seconds.
    /// </summary>
    private const int DefaultRetryTimeInSeconds = 30;
    private const int DefaultArchiveNodeCompletionRetryDelaySeconds = 10;
    private const int DefaultScanningRetryCount = 3;
    private const int DefaultScanInstanceQueueThreshold = 400;
    private const int DefaultRequeueRetryCounter = 6;
    private const int DefaultRequeueTimePerRetrySeconds = 5;
    private const int DefaultRequeueHealthyInstancesPercent = 50;
    private const int DefaultRateLimitTimePerRetrySeconds = 60;
    private const bool DefaultPerformanceModeValue = false;
    private const bool DefaultStoreArchiveScanResultsValue = false;
    private const int DefaultMaxConcurrentArchiveFetches = 16;
    private const bool DefaultWaitForArchiveCompletionValue = false;
    private const int DefaultArchivePendingCacheExpirationHours = 4;
    private const bool DefaultExperimentalMetadataHashLookupScanningValue = false;
    private const int DefaultArchiveHandoffMaxNodes = 20000;
    /// <summary>
    /// Used when the unavailable-time variable is blank or not an integer.
    /// </summary>
    private static readonly TimeSpan DefaultUnavailableTime = TimeSpan.FromMinutes(5);
    private const bool DefaultMultiTenantEnabled = false;
    private const bool DefaultArchivePerformanceModeValue = false;
    public static bool ExperimentalFeatureAsyncScanning { get; }
    public static int PollyRetryTime { get; }
    public static int ScanningRetryCount { get; }
    public static int ScanInstanceQueueThreshold { get; }
    public static int RequeueRetryCounter { get; }
    public static int RequeueTimePerRetrySeconds { get; }
    public static int RequeueHealthyInstancesPercent { get; }
    public static int RateLimitTimePerRetrySeconds { get; }
    public static bool PerformanceMode { get; }
    public static bool StoreArchiveScanResults { get; }
    public static int MaxConcurrentArchiveFetches { get; }
    public static bool WaitForArchiveCompletion { get; }
    public static int ArchivePendingCacheExpirationHours { get; }
    public static bool ExperimentalMetadataHashLookupScanning { get; }
    public static TimeSpan ScanInstanceUnavailableTime { get; }
    public static bool MultiTenantEnabled { get; }
    public static bool IsDevelopment { get; }
    public static int ArchiveNodeCompletionRetryDelaySeconds { get; }
    public static bool ArchivePerformanceMode { get; }
    public static int ArchiveHandoffMaxNodes { get; }
    public static CertificateValidationType MdCoreCertificateValidationType { get; }

    /// <summary>
    /// Runs once, before the first access to any static member, so each getter below runs exactly
    /// once per process.
    /// </summary>
    static EnvironmentVariable()
    {
        PollyRetryTime = GetPollyRetryTimeEnv();
        ScanningRetryCount = GetScanningRetryCount();
        ScanInstanceQueueThreshold = GetScanInstanceQueueThreshold();
        RequeueRetryCounter = GetRequeueRetryCounter();
        RequeueTimePerRetrySeconds = GetRequeueTimePerRetry();
        RequeueHealthyInstancesPercent = GetRequeueHealthyInstancesPercent();
        RateLimitTimePerRetrySeconds = GetRateLimitTimePerRetry();
        PerformanceMode = GetPerformanceMode();
        StoreArchiveScanResults = GetStoreArchiveScanResults();
        MaxConcurrentArchiveFetches = GetMaxConcurrentArchiveFetches();
        WaitForArchiveCompletion = GetWaitForArchiveCompletion();
        ArchivePerformanceMode = GetArchivePerformanceMode();
        ArchivePendingCacheExpirationHours = GetArchivePendingCacheExpirationHours();
        ExperimentalMetadataHashLookupScanning = GetExperimentalMetadataHashLookupScanning();
        ScanInstanceUnavailableTime = GetScanInstanceUnavailableTime();
        MultiTenantEnabled = GetMultiTenantEnabled();
        ArchiveNodeCompletionRetryDelaySeconds = GetArchiveNodeCompletionRetryDelaySeconds();
        ArchiveHandoffMaxNodes = GetArchiveHandoffMaxNodes();
        // Read inline rather than through a getter; a blank value selects
        // CertificateValidationType.Default and anything else is handed to
        // GenericParser.ParseToEnum.
        var certificateValidation = Environment.GetEnvironmentVariable(MdCoreCertificateValidationTypeEnvName);
        MdCoreCertificateValidationType = certificateValidation.IsNullOrWhiteSpace()
            ? CertificateValidationType.Default
            : GenericParser.ParseToEnum<CertificateValidationType>(certificateValidation);
        // A missing variable becomes an empty string, which matches neither accepted name, so
        // IsDevelopment is then false.
        var dotNetEnv = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") ?? string.Empty;
        // Accepts "Development" or "dev" in any letter case, e.g. "DEV" or "development".
        IsDevelopment = string.Equals(dotNetEnv, "Development", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(dotNetEnv, "dev", StringComparison.OrdinalIgnoreCase);
    }


    /// <summary>
    /// Like the other boolean getters, a value that bool.TryParse rejects ("yes", "1") yields
    /// false, the same result as a blank value.
    /// </summary>
    private static bool GetExperimentalMetadataHashLookupScanning()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ExperimentalMetadataHashLookupScanningEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultExperimentalMetadataHashLookupScanningValue;

        // bool.TryParse accepts "true" or "false" in any case; the result is true only when
        // parsing succeeds and the value is true.
        return bool.TryParse(envVarAsString, out var mdCloudAsyncScanningMode) && mdCloudAsyncScanningMode;
    }
    
    private static bool GetPerformanceMode()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(PerformanceModeEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultPerformanceModeValue;

        return bool.TryParse(envVarAsString, out var performanceMode) && performanceMode;
    }
    
    private static bool GetStoreArchiveScanResults()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(StoreArchiveScanResultsEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultStoreArchiveScanResultsValue;

        return bool.TryParse(envVarAsString, out var performanceMode) && performanceMode;
    }
    
    /// <summary>
    /// Worker count for archive fetches; must be a positive integer.
    /// </summary>
    private static int GetMaxConcurrentArchiveFetches()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(MaxConcurrentArchiveFetchesEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultMaxConcurrentArchiveFetches;

        // "abc", "0" and "-3" all fall back to 16; "32" is kept as 32.
        if (!int.TryParse(envVarAsString, out var maxConcurrent) || maxConcurrent <= 0)
            return DefaultMaxConcurrentArchiveFetches;

        return maxConcurrent;
    }
    
    private static bool GetWaitForArchiveCompletion()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(WaitForArchiveCompletionEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultWaitForArchiveCompletionValue;
        
        return bool.TryParse(envVarAsString, out var waitForArchiveCompletion) && waitForArchiveCompletion;
    }

    private static int GetArchivePendingCacheExpirationHours()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ArchivePendingCacheExpirationHoursEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultArchivePendingCacheExpirationHours;

        // Zero or negative hours fall back to the 4-hour default, e.g. "0" gives 4 and "12" gives
        // 12.
        if (!int.TryParse(envVarAsString, out var hours) || hours <= 0)
            return DefaultArchivePendingCacheExpirationHours;

        return hours;
    }

    private static int GetPollyRetryTimeEnv()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(PollyRetryTimeEnvName);
        
        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultRetryTimeInSeconds;
        }
        
        // There is no range check, so "0" gives 0 and "-5" gives -5 seconds.
        return int.TryParse(envVarAsString, out var retryInSeconds) ? retryInSeconds : DefaultRetryTimeInSeconds;
    }
    
    private static int GetScanningRetryCount()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ScanningRetryCountEnvName);
        
        // No blank check is needed here because int.TryParse returns false for null or whitespace,
        // which also yields the default of 3.
        if (!int.TryParse(envVarAsString, out var retryCount))
        {
            return DefaultScanningRetryCount;
        }

        // Zero and negative counts are replaced by the default, so at least one attempt count is
        // always positive.
        if (retryCount <= 0)
        {
            return DefaultScanningRetryCount;
        }

        return retryCount;
    }
    
    private static int GetScanInstanceQueueThreshold()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ScanInstanceQueueThresholdEnvName);
        
        // Same pattern as the retry count: missing, non-numeric, zero or negative values all give
        // 400.
        if (!int.TryParse(envVarAsString, out var retryCount))
        {
            return DefaultScanInstanceQueueThreshold;
        }

        if (retryCount <= 0)
        {
            return DefaultScanInstanceQueueThreshold;
        }

        return retryCount;
    }
    
    private static int GetRequeueRetryCounter()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(RequeueRetryCounterEnvName);
        
        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultRequeueRetryCounter;
        }
        
        // Any integer is used as is, including zero or negative; only blank or non-numeric values
        // give the default of 6.
        return int.TryParse(envVarAsString, out var requeueRetryCounter) ? requeueRetryCounter : DefaultRequeueRetryCounter;
    }
    
    private static int GetRequeueTimePerRetry()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(RequeueTimePerRetrySecondsEnvName);
        
        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultRequeueTimePerRetrySeconds;
        }
        
        // Any integer, including zero or negative, is accepted; "abc" gives the default of 5
        // seconds.
        return int.TryParse(envVarAsString, out var requeueStuckTimeInSeconds) ? requeueStuckTimeInSeconds : DefaultRequeueTimePerRetrySeconds;
    }

    private static int GetRequeueHealthyInstancesPercent()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(RequeueHealthyInstancesPercentEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultRequeueHealthyInstancesPercent;
        }

        if (!int.TryParse(envVarAsString, out var percent))
        {
            return DefaultRequeueHealthyInstancesPercent;
        }

        // Accept only values in (0,100]
        if (percent <= 0 || percent > 100)
        {
            // Example: "0" or "150" give 50, while "100" and "1" are kept.
            return DefaultRequeueHealthyInstancesPercent;
        }

        return percent;
    }
    
    private static int GetRateLimitTimePerRetry()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(RateLimitTimePerRetrySecondsEnvName);
        
        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultRateLimitTimePerRetrySeconds;
        }
        
        // Any integer is taken as is; blank or non-numeric values give 60 seconds.
        return int.TryParse(envVarAsString, out var rateLimitTimePerRetry) ? rateLimitTimePerRetry : DefaultRateLimitTimePerRetrySeconds;
    }
    
    private static TimeSpan GetScanInstanceUnavailableTime()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ScanInstanceUnavailableTimeEnv);

        if (string.IsNullOrWhiteSpace(envVarAsString))
        {
            return DefaultUnavailableTime;
        }

        // The integer is treated as minutes: "10" gives a 10-minute TimeSpan, "abc" gives 5
        // minutes.
        return int.TryParse(envVarAsString, out var retryInSeconds) ? TimeSpan.FromMinutes(retryInSeconds) : DefaultUnavailableTime;
    }
    
    private static bool GetMultiTenantEnabled()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultMultiTenantEnabled;

        return bool.TryParse(envVarAsString, out var multiTenantEnabled) && multiTenantEnabled;
    }

    private static int GetArchiveNodeCompletionRetryDelaySeconds()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ArchiveNodeCompletionRetryDelaySecondsEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultArchiveNodeCompletionRetryDelaySeconds;

        // Unlike the other integer getters, zero is allowed here ("0" means no delay); only
        // negative or non-numeric values give 10 seconds.
        if (!int.TryParse(envVarAsString, out var seconds) || seconds < 0)
            return DefaultArchiveNodeCompletionRetryDelaySeconds;

        return seconds;
    }
    
    private static bool GetArchivePerformanceMode()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ArchivePerformanceModeEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultArchivePerformanceModeValue;

        return bool.TryParse(envVarAsString, out var archivePerformanceMode) && archivePerformanceMode;
    }

    private static int GetArchiveHandoffMaxNodes()
    {
        var envVarAsString = Environment.GetEnvironmentVariable(ArchiveHandoffMaxNodesEnvName);
        if (string.IsNullOrWhiteSpace(envVarAsString))
            return DefaultArchiveHandoffMaxNodes;

        // Non-numeric, zero or negative values give 20000; "500" is kept as 500.
        if (!int.TryParse(envVarAsString, out var maxNodes) || maxNodes <= 0)
            return DefaultArchiveHandoffMaxNodes;

        return maxNodes;
    }
}
