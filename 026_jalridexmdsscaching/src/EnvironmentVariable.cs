/*
 * Reads cache and retry settings from process environment variables once, in static initializers,
 * and exposes them as read-only properties. The cache address values are passed on raw, possibly
 * null, for CacheServerSettings to fill in defaults. Numeric and boolean settings fall back to the
 * constants at the end of the class when the variable is unset, blank or unparsable. Changes to
 * the environment after the first use of the class are not seen.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.caching;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
public static class EnvironmentVariable
{
    /// <summary>
    /// The variable-name constants are compile-time constants, so these initializers can use them
    /// even though they are declared further down.
    /// </summary>
    internal static string CacheUri { get; } = GetCacheUriString();
    internal static string CacheUrl { get; } = GetCacheUrlString();
    internal static string CachePort { get; } = GetCachePortString();
    internal static int PollyRetryTime { get; } = GetPollyRetryTimeEnv();
    internal static int PollyRetryCount { get; } = GetPollyRetryCountEnv();
    public static bool PerformanceMode { get; } = GetPerformanceMode();
    
    private static bool GetPerformanceMode()
    {
        var performanceMode = Environment.GetEnvironmentVariable(PerformanceModeEnvName);
        if (string.IsNullOrWhiteSpace(performanceMode))
            return DefaultPerformanceModeValue;
        // bool.TryParse accepts "true" or "false" in any case; text such as "1" or "yes" fails to
        // parse and gives false.
        return bool.TryParse(performanceMode, out var result) && result;
    }
    
    private static int GetPollyRetryTimeEnv()
    {
        var retryTime = Environment.GetEnvironmentVariable(PollyRetryTimeEnvName);
        if (string.IsNullOrWhiteSpace(retryTime)) return DefaultRetryTimeInSeconds;

        // Any parsable integer, including 0 or a negative one, is returned as is; "abc" gives the
        // default of 30.
        return int.TryParse(retryTime, out var result) ? result : DefaultRetryTimeInSeconds;
    }

    private static int GetPollyRetryCountEnv()
    {
        var retryCount = Environment.GetEnvironmentVariable(PollyRetryCountEnvName);
        if (string.IsNullOrWhiteSpace(retryCount)) return DefaultRetryCount;

        return int.TryParse(retryCount, out var result) ? result : DefaultRetryCount;
    }

    private static string GetCacheUriString()
    {
        // Null when the variable is unset, which sends CacheServerSettings on to the URL and port.
        return Environment.GetEnvironmentVariable(CacheUriEnvName);
    }
    private static string GetCacheUrlString()
    {
        return Environment.GetEnvironmentVariable(CacheUrlEnvName);
    }

    private static string GetCachePortString()
    {
        return Environment.GetEnvironmentVariable(CachePortEnvName);
    }
    
    
    private const string CacheUrlEnvName = "CACHE_SERVICE_URL";
    private const string CachePortEnvName = "CACHE_SERVICE_PORT";
    private const string CacheUriEnvName = "CACHE_SERVICE_URI";
    private const string PollyRetryTimeEnvName = "POLLY_RETRY_TIME";
    private const string PollyRetryCountEnvName = "POLLY_RETRY_COUNT";
    private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
    
    private const int DefaultRetryTimeInSeconds = 30;
    private const int DefaultRetryCount = 3;
    private const bool DefaultPerformanceModeValue = false;
}
