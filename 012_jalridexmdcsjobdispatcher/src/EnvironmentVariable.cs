/*
 * Reads the job dispatcher's tuning settings from process environment variables and exposes them
 * as static get-only properties. Each property initializer calls a private getter that parses its
 * variable and returns a constant default when the variable is absent or rejected. All values are
 * therefore fixed once the type initializes, and a changed variable takes effect only after a
 * restart. The getters differ in what they reject: most reject values below 1, the throttler
 * limits reject only negatives, one getter caps at 1, and a few accept any parsed integer.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class EnvironmentVariable
{
    /// <summary>
    /// Variable names read by the getters below; the scheduler job timeout instead names its
    /// variable inline in its initializer.
    /// </summary>
    private const string DiscoveryCompletedCheckSecondsTimeEnv = "DISCOVERY_COMPLETED_CHECK_SECONDS";
    private const string RtpPollingIntervalSecondsEnv = "RTP_POLLING_INTERVAL_SECONDS";
    private const string DiscoveryServiceReprocessingFailedTime = "DISCOVERY_SERVICE_REPROCESSING_FAILED_TIME_HOURS";
    private const string MarkStuckFilesAsFailedHours = "MARK_STUCK_FILE_AS_FAILED_HOURS";
    private const string ReprocessFailedConfigJobEnv = "REPROCESS_FAILED_CANCELLED_JOB_CONFIG";
    private const string DebounceJobsTimeSecondsEnv = "DEBOUNCE_JOBS_TIME_SECONDS";
    private const string ReadyZCacheJobSecondsEnvName = "READYZ_CACHE_JOB_SECONDS";
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";
    private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
    private const string WaitForArchiveCompletionEnvName = "SCAN_WAITS_FOR_ARCHIVE_COMPLETION";
    private const string WaitForExternalScanProcessingEnvName = "SCAN_WAITS_FOR_EXTERNAL_PROCESSING";
    private const string ExternalProcessingPendingExpirationHoursEnvName = "EXTERNAL_PROCESSING_PENDING_EXPIRATION_HOURS";
    private const string RemediationStuckTimeoutHoursEnv = "REMEDIATION_STUCK_TIMEOUT_HOURS";
    private const string ThrottleQueueInterrogationIntervalSecondsEnvName = "THROTTLE_QUEUE_INTERROGATION_INTERVAL_SECONDS";
    private const string DiscoveryThrottlerMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_MAX_PENDING_FILES";
    private const string DiscoveryThrottlerNotScannedMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_NOT_SCANNED_MAX_PENDING_FILES";
    private const string DiscoveryThrottlerRemediationCompletedMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_REMEDIATION_COMPLETED_MAX_PENDING_FILES";
    private const string ScheduledJobPollerIntervalSecondsEnv = "SCHEDULED_JOB_POLLER_INTERVAL_SECONDS";
    private const string CompletedJobRetentionDaysEnv = "COMPLETED_JOB_RETENTION_DAYS";
    private const string ExecutorHeartbeatTtlSecondsEnv = "EXECUTOR_HEARTBEAT_TTL_SECONDS";
    private const string ExecutorHeartbeatGracePeriodSecondsEnv = "EXECUTOR_HEARTBEAT_GRACE_PERIOD_SECONDS";

    /// <summary>
    /// Fallbacks returned when a variable is missing or rejected; every private getter below falls
    /// back to one of these.
    /// </summary>
    private const int DefaultDiscoveryCompletedCheckSecondsTimeEnv = 10;
    private const int DefaultRtpPollingIntervalSecondsEnv = 5;
    private const int DiscoveryServiceReprocessingFailedTimeHours = 24;
    private const int DefaultMarkStuckFilesAsFailedTimeHours = 24;
    /// <summary>
    /// Also serves as the upper cap in GetReprocessFailedConfigJob, so that setting can never
    /// exceed 1.
    /// </summary>
    private const int DefaultReprocessFailedConfigJob = 1;
    /// <summary>
    /// A TimeSpan rather than an int const, which GetDebounceJobsTimeSeconds converts back to 20
    /// whole seconds. As a static readonly field it must stay declared above
    /// DebounceJobsTimeSeconds. Static initializers run in textual order, so if the property came
    /// first, the getter would read a zero TimeSpan and return 0 seconds.
    /// </summary>
    private static readonly TimeSpan DefaultDebounceJobsTimeSeconds = TimeSpan.FromSeconds(20);
    private const int DefaultReadyZCacheJobSeconds = 5;
    private const bool DefaultMultiTenantEnabled = false;
    private const bool DefaultPerformanceModeValue = false;
    private const bool DefaultWaitForArchiveCompletionValue = false;
    private const bool DefaultWaitForExternalScanProcessingValue = false;
    private const int DefaultExternalProcessingPendingExpirationHours = 24;
    private const int DefaultRemediationStuckTimeoutHours = 1;
    private const int DefaultThrottleQueueInterrogationIntervalSeconds = 30;
    private const int DefaultDiscoveryThrottlerMaxPendingFiles = 5000;
    private const int DefaultDiscoveryThrottlerNotScannedMaxPendingFiles = 50000;
    private const int DefaultDiscoveryThrottlerRemediationCompletedMaxPendingFiles = 50000;
    private const int DefaultScheduledJobPollerIntervalSeconds = 10;
    private const int DefaultCompletedJobRetentionDays = 7;
    private const int DefaultExecutorHeartbeatTtlSeconds = 45;
    private const int DefaultExecutorHeartbeatGracePeriodSeconds = 60;

    /// <summary>
    /// Each initializer runs once, in declaration order, during type initialization, so these
    /// values never reflect later changes to the environment.
    /// </summary>
    internal static TimeSpan ReprocessingFailedTime { get; } = GetReprocessingFailedTime();
    internal static TimeSpan MarkStuckFilesAsFailedTime { get; } = GetStuckFilesMarkFailedAfterTime();
    internal static TimeSpan RemediationStuckTimeout { get; } = GetRemediationStuckTimeout();
    internal static int ReprocessFailedConfigJob { get; } = GetReprocessFailedConfigJob();
    internal static int DiscoveryCompletedCheckSecondsTime { get; } = GetDiscoveryCompletedCheckSecondsTime();
    internal static int RtpPollingIntervalSeconds { get; } = GetRtpPollingIntervalSeconds();
    internal static int DebounceJobsTimeSeconds { get; } = GetDebounceJobsTimeSeconds();
    internal static int ReadyZCacheJobSeconds { get; } = GetReadyZCacheJobSeconds();
    /// <summary>
    /// Public rather than internal, unlike the other settings, so code outside this assembly can
    /// read it.
    /// </summary>
    public static bool MultiTenantEnabled { get; } = GetMultiTenantEnabled();
    internal static bool PerformanceMode { get; } = GetPerformanceMode();
    internal static bool WaitForArchiveCompletion { get; } = GetWaitForArchiveCompletion();
    internal static bool WaitForExternalScanProcessing { get; } = GetWaitForExternalScanProcessing();
    internal static int ExternalProcessingPendingExpirationHours { get; } = GetExternalProcessingPendingExpirationHours();
    internal static int ThrottleQueueInterrogationIntervalSeconds { get; } = GetThrottleQueueInterrogationIntervalSeconds();
    internal static int DiscoveryThrottlerMaxPendingFiles { get; } = GetDiscoveryThrottlerMaxPendingFiles();
    internal static int DiscoveryThrottlerNotScannedMaxPendingFiles { get; } = GetDiscoveryThrottlerNotScannedMaxPendingFiles();
    internal static int DiscoveryThrottlerRemediationCompletedMaxPendingFiles { get; } = GetDiscoveryThrottlerRemediationCompletedMaxPendingFiles();
    internal static int ScheduledJobPollerIntervalSeconds { get; } = GetScheduledJobPollerIntervalSeconds();
    internal static int CompletedJobRetentionDays { get; } = GetCompletedJobRetentionDays();
    internal static int ExecutorHeartbeatTtlSeconds { get; } = GetExecutorHeartbeatTtlSeconds();
    internal static int ExecutorHeartbeatGracePeriodSeconds { get; } = GetExecutorHeartbeatGracePeriodSeconds();
    /// <summary>
    /// Reads its variable inline: a positive integer is used as is, while a missing value, 0, a
    /// negative or non-numeric text gives 3600 seconds.
    /// </summary>
    internal static int SchedulerJobTimeoutSeconds { get; } =
        int.TryParse(Environment.GetEnvironmentVariable("SCHEDULER_JOB_TIMEOUT_SECONDS"), out var timeout) && timeout > 0 ? timeout : 3600;

    /// <summary>
    /// A blank or missing value gives false. Otherwise bool.TryParse accepts "true" or "false" in
    /// any letter case, so "True" gives true, while "1" or "yes" fail to parse and also give false.
    /// </summary>
    private static bool GetWaitForArchiveCompletion()
    {
        var rawValue = Environment.GetEnvironmentVariable(WaitForArchiveCompletionEnvName);

        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return DefaultWaitForArchiveCompletionValue;
        }

        return bool.TryParse(rawValue, out var result) && result;
    }

    /// <summary>
    /// Same rules as GetWaitForArchiveCompletion: only a value that bool.TryParse reads as true
    /// turns it on.
    /// </summary>
    private static bool GetWaitForExternalScanProcessing()
    {
        var rawValue = Environment.GetEnvironmentVariable(WaitForExternalScanProcessingEnvName);

        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return DefaultWaitForExternalScanProcessingValue;
        }

        return bool.TryParse(rawValue, out var result) && result;
    }

    /// <summary>
    /// Returns 24 when the variable is blank, not an integer, or below 1; for example "48" gives 48
    /// and "0" gives 24.
    /// </summary>
    private static int GetExternalProcessingPendingExpirationHours()
    {
        var rawValue = Environment.GetEnvironmentVariable(ExternalProcessingPendingExpirationHoursEnvName);
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            return DefaultExternalProcessingPendingExpirationHours;
        }

        if (!int.TryParse(rawValue, out var parsedValue) || parsedValue < 1)
        {
            return DefaultExternalProcessingPendingExpirationHours;
        }

        return parsedValue;
    }

    /// <summary>
    /// int.TryParse returns false for a null string, so a missing variable falls to the 5-second
    /// default without a separate blank check; "0" or "-3" also give 5.
    /// </summary>
    private static int GetRtpPollingIntervalSeconds()
    {
        var rawValue = Environment.GetEnvironmentVariable(RtpPollingIntervalSecondsEnv);

        if (!int.TryParse(rawValue, out var parsedValue)) return DefaultRtpPollingIntervalSecondsEnv;

        if (parsedValue < 1) return DefaultRtpPollingIntervalSecondsEnv;

        return parsedValue;
    }

    private static int GetDebounceJobsTimeSeconds()
    {
        var debounceTime = Environment.GetEnvironmentVariable(DebounceJobsTimeSecondsEnv);

        // Uses int.Parse rather than TryParse, so a set value that is not an integer, such as
        // "20s", throws FormatException. Because this runs in a static initializer, the first use
        // of the class then fails with TypeInitializationException. No range check applies, so "0"
        // gives 0 and "-5" gives -5, while a blank value gives 20.
        return !string.IsNullOrWhiteSpace(debounceTime) ? int.Parse(debounceTime) : (int)DefaultDebounceJobsTimeSeconds.TotalSeconds;
    }

    private static TimeSpan GetStuckFilesMarkFailedAfterTime()
    {
        var failTimeInHours = Environment.GetEnvironmentVariable(MarkStuckFilesAsFailedHours);

        // Any integer passes through with no range check, so "0" gives TimeSpan.Zero and "-2" a
        // negative span; a missing or non-numeric value gives 24 hours.
        return TimeSpan.FromHours(int.TryParse(failTimeInHours, out var hoursCount) ? hoursCount : DefaultMarkStuckFilesAsFailedTimeHours);
    }

    private static TimeSpan GetReprocessingFailedTime()
    {
        var failedDiscoveryTime = Environment.GetEnvironmentVariable(DiscoveryServiceReprocessingFailedTime);

        // Same parsing as GetStuckFilesMarkFailedAfterTime, but with its own variable: "12" gives
        // 12 hours, a missing value or "abc" gives 24 hours, and non-positive values pass
        // unchanged.
        return TimeSpan.FromHours(int.TryParse(failedDiscoveryTime, out var hoursCount) ? hoursCount : DiscoveryServiceReprocessingFailedTimeHours);
    }

    private static int GetReprocessFailedConfigJob()
    {
        var reprocessConfigJobString = Environment.GetEnvironmentVariable(ReprocessFailedConfigJobEnv);

        if (!int.TryParse(reprocessConfigJobString, out var reprocessConfigJob)) return DefaultReprocessFailedConfigJob;

        // Caps rather than falls back: "5" gives 1, while "0" and "-3" pass through unchanged, so
        // the result is any integer up to 1; a missing or non-numeric value gives 1.
        if (reprocessConfigJob > DefaultReprocessFailedConfigJob) return DefaultReprocessFailedConfigJob;

        return reprocessConfigJob;
    }

    private static int GetDiscoveryCompletedCheckSecondsTime()
    {
        var secondsTime = Environment.GetEnvironmentVariable(DiscoveryCompletedCheckSecondsTimeEnv);

        // Values below 1 or that fail to parse give 10 seconds; "30" gives 30.
        if (!int.TryParse(secondsTime, out var parsedSecondsTime)) return DefaultDiscoveryCompletedCheckSecondsTimeEnv;

        if (parsedSecondsTime < 1) return DefaultDiscoveryCompletedCheckSecondsTimeEnv;

        return parsedSecondsTime;
    }

    private static int GetReadyZCacheJobSeconds()
    {
        var readyZCacheJobSeconds = Environment.GetEnvironmentVariable(ReadyZCacheJobSecondsEnvName);

        if (string.IsNullOrWhiteSpace(readyZCacheJobSeconds)) return DefaultReadyZCacheJobSeconds;

        // Accepts any parsed integer, including 0 or negatives; only a blank or non-numeric value
        // gives 5 seconds.
        if (int.TryParse(readyZCacheJobSeconds, out var parsedReadyZCacheJobSeconds)) return parsedReadyZCacheJobSeconds;

        return DefaultReadyZCacheJobSeconds;
    }

    /// <summary>
    /// Same boolean rules as the wait flags: false unless bool.TryParse reads the value as true.
    /// </summary>
    private static bool GetPerformanceMode()
    {
        var envValue = Environment.GetEnvironmentVariable(PerformanceModeEnvName);

        if (string.IsNullOrWhiteSpace(envValue))
        {
            return DefaultPerformanceModeValue;
        }

        return bool.TryParse(envValue, out var parsedValue) && parsedValue;
    }

    /// <summary>
    /// Same rules again, so "TRUE" turns multi-tenancy on and anything unparsable leaves it off.
    /// </summary>
    private static bool GetMultiTenantEnabled()
    {
        var envValue = Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName);

        if (string.IsNullOrWhiteSpace(envValue))
        {
            return DefaultMultiTenantEnabled;
        }

        return bool.TryParse(envValue, out var parsedValue) && parsedValue;
    }

    private static TimeSpan GetRemediationStuckTimeout()
    {
        var timeoutHours = Environment.GetEnvironmentVariable(RemediationStuckTimeoutHoursEnv);

        // A positive hour count is used as is; 0, negatives, missing or non-numeric values give 1
        // hour, so "3" gives 3 hours and "0" gives 1 hour.
        return TimeSpan.FromHours(int.TryParse(timeoutHours, out var hoursCount) && hoursCount > 0 ? hoursCount : DefaultRemediationStuckTimeoutHours);
    }

    private static int GetThrottleQueueInterrogationIntervalSeconds()
    {
        var intervalValue = Environment.GetEnvironmentVariable(ThrottleQueueInterrogationIntervalSecondsEnvName);

        // Non-numeric values or values below 1 give 30 seconds.
        if (!int.TryParse(intervalValue, out var parsedInterval)) return DefaultThrottleQueueInterrogationIntervalSeconds;

        if (parsedInterval < 1) return DefaultThrottleQueueInterrogationIntervalSeconds;

        return parsedInterval;
    }

    private static int GetDiscoveryThrottlerMaxPendingFiles()
    {
        var maxPendingFilesValue = Environment.GetEnvironmentVariable(DiscoveryThrottlerMaxPendingFilesEnvName);

        if (string.IsNullOrWhiteSpace(maxPendingFilesValue))
        {
            return DefaultDiscoveryThrottlerMaxPendingFiles;
        }

        var parsedValue = int.TryParse(maxPendingFilesValue, out var parsed) ? parsed : DefaultDiscoveryThrottlerMaxPendingFiles;

        // Unlike the interval getters, this accepts 0 and rejects only negatives: "0" gives 0 and
        // "-1" gives 5000. A value too large for an int, such as "99999999999", fails TryParse and
        // also gives 5000.
        return parsedValue >= 0 ? parsedValue : DefaultDiscoveryThrottlerMaxPendingFiles;
    }

    /// <summary>
    /// Same rules as GetDiscoveryThrottlerMaxPendingFiles, but with a 50000 default.
    /// </summary>
    private static int GetDiscoveryThrottlerNotScannedMaxPendingFiles()
    {
        var value = Environment.GetEnvironmentVariable(DiscoveryThrottlerNotScannedMaxPendingFilesEnvName);

        if (string.IsNullOrWhiteSpace(value))
        {
            return DefaultDiscoveryThrottlerNotScannedMaxPendingFiles;
        }

        var parsedValue = int.TryParse(value, out var parsed) ? parsed : DefaultDiscoveryThrottlerNotScannedMaxPendingFiles;

        return parsedValue >= 0 ? parsedValue : DefaultDiscoveryThrottlerNotScannedMaxPendingFiles;
    }

    /// <summary>
    /// Same rules again, also defaulting to 50000 on blank, non-numeric or negative input.
    /// </summary>
    private static int GetDiscoveryThrottlerRemediationCompletedMaxPendingFiles()
    {
        var value = Environment.GetEnvironmentVariable(DiscoveryThrottlerRemediationCompletedMaxPendingFilesEnvName);

        if (string.IsNullOrWhiteSpace(value))
        {
            return DefaultDiscoveryThrottlerRemediationCompletedMaxPendingFiles;
        }

        var parsedValue = int.TryParse(value, out var parsed) ? parsed : DefaultDiscoveryThrottlerRemediationCompletedMaxPendingFiles;

        return parsedValue >= 0 ? parsedValue : DefaultDiscoveryThrottlerRemediationCompletedMaxPendingFiles;
    }

    private static int GetScheduledJobPollerIntervalSeconds()
    {
        var intervalValue = Environment.GetEnvironmentVariable(ScheduledJobPollerIntervalSecondsEnv);

        // Positive integers only; anything else gives 10 seconds.
        if (!int.TryParse(intervalValue, out var suppliedInterval)) return DefaultScheduledJobPollerIntervalSeconds;

        if (suppliedInterval < 1) return DefaultScheduledJobPollerIntervalSeconds;

        return suppliedInterval;
    }

    private static int GetCompletedJobRetentionDays()
    {
        var retentionValue = Environment.GetEnvironmentVariable(CompletedJobRetentionDaysEnv);

        // Positive integers only; "0", "-1" or a missing value give 7 days.
        if (!int.TryParse(retentionValue, out var suppliedRetention)) return DefaultCompletedJobRetentionDays;

        if (suppliedRetention < 1) return DefaultCompletedJobRetentionDays;

        return suppliedRetention;
    }

    private static int GetExecutorHeartbeatTtlSeconds()
    {
        var value = Environment.GetEnvironmentVariable(ExecutorHeartbeatTtlSecondsEnv);

        // Positive integers only, otherwise 45 seconds.
        if (!int.TryParse(value, out var parsedValue)) return DefaultExecutorHeartbeatTtlSeconds;

        if (parsedValue < 1) return DefaultExecutorHeartbeatTtlSeconds;

        return parsedValue;
    }

    private static int GetExecutorHeartbeatGracePeriodSeconds()
    {
        var value = Environment.GetEnvironmentVariable(ExecutorHeartbeatGracePeriodSecondsEnv);

        // Positive integers only, otherwise 60 seconds.
        if (!int.TryParse(value, out var parsedValue)) return DefaultExecutorHeartbeatGracePeriodSeconds;

        if (parsedValue < 1) return DefaultExecutorHeartbeatGracePeriodSeconds;

        return parsedValue;
    }
}
