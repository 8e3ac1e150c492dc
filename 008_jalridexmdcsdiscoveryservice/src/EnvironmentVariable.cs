/*
 * Reads five discovery-service settings from environment variables once, in the static
 * constructor, and exposes them as read-only static properties. When a variable is unset or blank,
 * its getter returns a default: 10 for parallelism and for cooldown, false for the two flags, and
 * ProcessFileOnDiscoveryService for the SMB RTP strategy. The values are cached on first use of
 * the class, so changing a variable after that has no effect on the running process.
 */
using System;
using System.Threading;
using jalridex.mdcs.common;

namespace jalridex.mdcs.discovery.service;

internal static class EnvironmentVariable
{
    private const string DiscoveryServiceDegreeOfParallelismEnvName = "DISCOVERY_SERVICE_DEGREE_OF_PARALLELISM";
    private const string DiscoveryServicePerformanceOptimizationEnvName = "DISCOVERY_SERVICE_PERFORMANCE_OPTIMIZATION";
    private const string DiscoveryServiceSmbRtpProcessHandlingEnvName = "DISCOVERY_SERVICE_SMB_RTP_PROCESS_HANDLING";

    private const string DiscoveryServiceCooldownEnvName = "DISCOVERY_SERVICE_COOLDOWN";
    private const string DiscoveryServiceIgnoreEmptyObjectsEnvName = "DISCOVERY_SERVICE_IGNORE_EMPTY_OBJECTS";

    /// <summary>
    /// Fallback for DegreeOfParallelismEnv when the variable is unset, blank, not an integer, or
    /// outside the accepted range.
    /// </summary>
    private const int DefaultProcessingThreads = 10;
    /// <summary>
    /// Fallback for DiscoveryCooldownEnv when the variable is unset, blank or not an integer.
    /// </summary>
    private const int DefaultCooldownInSeconds = 10;

    public static int DegreeOfParallelismEnv { get; }
    public static bool HasPerformanceIncreaseEnv { get; }
    public static int DiscoveryCooldownEnv { get; }

    public static SmbRtpProcessingHandlingStrategy SmbRtpProcessingHandlingEnv { get; }

    public static bool ShouldIgnoreEmptyObjects { get; }

    static EnvironmentVariable()
    {
        DegreeOfParallelismEnv = GetDegreeOfParallelismEnv();
        HasPerformanceIncreaseEnv = GetPerformanceIncreaseEnv();
        SmbRtpProcessingHandlingEnv = GetSmbRtpProcessingHandling();
        DiscoveryCooldownEnv = GetDiscoveryCooldownEnv();
        ShouldIgnoreEmptyObjects = GetIgnoreEmptyObjectsEnv();
    }

    private static int GetDegreeOfParallelismEnv()
    {
        // The first out value is the number of worker threads free in the pool at the moment the
        // class initializes, not a configured maximum, and it sets the upper bound checked below.
        ThreadPool.GetAvailableThreads(out var maxWorkerThreads, out _);

        var degreeOfParallelismEnvValue = Environment.GetEnvironmentVariable(DiscoveryServiceDegreeOfParallelismEnvName);

        if (degreeOfParallelismEnvValue.IsNullOrWhiteSpace()) return DefaultProcessingThreads;

        // Text that is not an integer falls back silently, with no error logged.
        if (!int.TryParse(degreeOfParallelismEnvValue, out var degreeOfParallelismEnv)) return DefaultProcessingThreads;

        // Accepted range is 1 up to one less than that free-thread count. With 100 free workers,
        // "16" returns 16, while "0", "100" or "-4" are logged as invalid and replaced by 10.
        if (degreeOfParallelismEnv > 0 && degreeOfParallelismEnv < maxWorkerThreads) return degreeOfParallelismEnv;

        ServiceLogger.LogError(LoggerName.Console,
            $"Invalid parameter specified for {DiscoveryServiceDegreeOfParallelismEnvName} - {degreeOfParallelismEnv}");

        return DefaultProcessingThreads;
    }

    private static bool GetPerformanceIncreaseEnv()
    {
        var hasPerformanceIncreaseEnvValue = Environment.GetEnvironmentVariable(DiscoveryServicePerformanceOptimizationEnvName);

        // Blank text counts as false without calling the parser. Any other text is decided by
        // EnvironmentVariableParser.ParseToBool, which also receives the variable name.
        return !string.IsNullOrWhiteSpace(hasPerformanceIncreaseEnvValue) &&
               EnvironmentVariableParser.ParseToBool(hasPerformanceIncreaseEnvValue,
                   DiscoveryServicePerformanceOptimizationEnvName);
    }

    private static SmbRtpProcessingHandlingStrategy GetSmbRtpProcessingHandling()
    {
        var smbRtpProcessingHandlingValue = Environment.GetEnvironmentVariable(DiscoveryServiceSmbRtpProcessHandlingEnvName);

        // Blank text selects ProcessFileOnDiscoveryService. Any other text goes to
        // GenericParser.ParseToEnum, so that parser decides how unrecognized text is handled.
        return string.IsNullOrWhiteSpace(smbRtpProcessingHandlingValue)
            ? SmbRtpProcessingHandlingStrategy.ProcessFileOnDiscoveryService
            : GenericParser.ParseToEnum<SmbRtpProcessingHandlingStrategy>(smbRtpProcessingHandlingValue);
    }

    private static int GetDiscoveryCooldownEnv()
    {
        var discoveryCooldownEnvValue = Environment.GetEnvironmentVariable(DiscoveryServiceCooldownEnvName);

        if (discoveryCooldownEnvValue.IsNullOrWhiteSpace()) return DefaultCooldownInSeconds;

        // Any text that int.TryParse accepts is returned unchanged. Only blank or unparseable text
        // falls back to 10.
        return int.TryParse(discoveryCooldownEnvValue, out var discoveryCooldownEnv) ? discoveryCooldownEnv : DefaultCooldownInSeconds;
    }
    
    private static bool GetIgnoreEmptyObjectsEnv()
    {
        var emptyObjectsEnvValue = Environment.GetEnvironmentVariable(DiscoveryServiceIgnoreEmptyObjectsEnvName);

        // Same rule as the performance flag: blank text is false, and anything else is left to
        // ParseToBool.
        return !string.IsNullOrWhiteSpace(emptyObjectsEnvValue) &&
               EnvironmentVariableParser.ParseToBool(emptyObjectsEnvValue,
                   DiscoveryServiceIgnoreEmptyObjectsEnvName);
    }
}
