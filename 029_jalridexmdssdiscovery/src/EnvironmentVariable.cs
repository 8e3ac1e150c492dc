/*
 * Reads the discovery service's environment settings once, when the class is first touched, and
 * keeps them in static read-only properties, so changes to the environment after startup have no
 * effect. Each getter falls back to a default constant when its variable is blank. The integer
 * getters also fall back when the text is not a valid int, and most of them enforce a lower bound;
 * the debounce setting also has an upper bound. The throttle values feed both
 * DiscoveryThrottleHelper's threshold checks and DiscoveryThrottlePolicy's pipelines.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.discovery
{
    [ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
    public static class EnvironmentVariable
    {
        private const string DiscoveryServiceIgnoreEmptyObjectsEnvName = "DISCOVERY_SERVICE_IGNORE_EMPTY_OBJECTS";
        private const string ExperimentalMetadataHashLookupScanningEnvName = "EXPERIMENTAL_METADATA_HASH_LOOKUP_SCANNING";
        private const string DiscoveryThrottlerMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_MAX_PENDING_FILES";
        private const string DiscoveryThrottlerDelayMillisecondsEnvName = "DISCOVERY_THROTTLER_DELAY_MILLISECONDS";
        private const string DiscoveryThrottlerMaxRetryAttemptsEnvName = "DISCOVERY_THROTTLER_MAX_RETRY_ATTEMPTS";
        private const string DiscoveryThrottlerMaxDelayMinutesEnvName = "DISCOVERY_THROTTLER_MAX_DELAY_MINUTES";
        private const string DiscoveryThrottlerNotScannedMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_NOT_SCANNED_MAX_PENDING_FILES";
        private const string DiscoveryThrottlerRemediationCompletedMaxPendingFilesEnvName = "DISCOVERY_THROTTLER_REMEDIATION_COMPLETED_MAX_PENDING_FILES";
        private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
        private const string FileDiscoveryDebounceEnvName = "FILE_DISCOVERY_DEBOUNCE_INTERVAL";

        private const string GrpcBatchWatchdogTimeoutMinutesEnvName = "GRPC_BATCH_TIMEOUT_MINUTES";

        /// <summary>
        /// Limits are compared as a queue depth strictly above the value, so a setting of 0
        /// throttles as soon as a single message is queued.
        /// </summary>
        private const int DefaultThrottleMaxPendingFilesValue = 5000;
        /// <summary>
        /// Base retry delay of one minute, used when the variable is blank or not an integer.
        /// </summary>
        private const int DefaultThrottleDelayMillisecondsValue = 60000;
        private const int DefaultThrottlerMaxRetryAttempts = 10;
        private const int DefaultThrottlerMaxDelayMinutes = 10;
        private const int DefaultThrottlerNotScannedMaxPendingFilesValue = 50000;
        private const int DefaultThrottlerRemediationCompletedMaxPendingFilesValue = 50000;
        private const bool DefaultPerformanceModeValue = false;
        private const int DefaultFileDiscoveryDebounceValue = 0;

        private const int DefaultGrpcBatchWatchdogTimeoutMinutes = 30;
        
        /// <summary>
        /// Upper clamp for the debounce setting; larger values are cut down to it rather than
        /// rejected.
        /// </summary>
        private const int MaxFileDiscoveryDebounceValue = 3600;
        
        private const bool DefaultExperimentalMetadataHashLookupScanningValue = false;

        /// <summary>
        /// Internal, unlike the other settings, so only code in the same assembly can read it.
        /// </summary>
        internal static bool ShouldIgnoreEmptyObjects { get; } = GetIgnoreEmptyObjectsEnv();

        /// <summary>
        /// Each property initializer calls its getter once during static initialization; the
        /// getters use only constants, so the order of these properties does not matter.
        /// </summary>
        public static int DiscoveryThrottlerMaxPendingFiles { get; } = GetDiscoveryThrottlerMaxPendingFiles();

        public static TimeSpan DiscoveryThrottlerDelayMilliseconds { get; } = GetDiscoveryThrottlerDelayMilliseconds();

        public static int DiscoveryThrottlerMaxRetryAttempts { get; } = GetDiscoveryThrottlerMaxRetryAttempts();

        public static int DiscoveryThrottlerMaxDelayMinutes { get; } = GetDiscoveryThrottlerMaxDelayMinutes();

        public static int DiscoveryThrottlerNotScannedMaxPendingFiles { get; } = GetDiscoveryThrottlerNotScannedMaxPendingFiles();

        public static int DiscoveryThrottlerRemediationCompletedMaxPendingFiles { get; } = GetDiscoveryThrottlerRemediationCompletedMaxPendingFiles();

        public static bool PerformanceMode { get; } = GetPerformanceMode();

        public static int FileDiscoveryDebounce { get; } = GetFileDiscoveryDebounce();
        
        public static bool ExperimentalMetadataHashLookupScanning { get; } = GetExperimentalMetadataHashLookupScanning();

        public static TimeSpan GrpcBatchWatchdogTimeout { get; } = GetGrpcBatchWatchdogTimeout();

        private static bool GetIgnoreEmptyObjectsEnv()
        {
            var ignoreEmptyObjectsEnv = Environment.GetEnvironmentVariable(DiscoveryServiceIgnoreEmptyObjectsEnvName);
            // An unset or blank variable means empty objects are kept; any other text is handed to
            // the shared parser.
            return !string.IsNullOrWhiteSpace(ignoreEmptyObjectsEnv) && EnvironmentVariableParser.ParseToBool(ignoreEmptyObjectsEnv, DiscoveryServiceIgnoreEmptyObjectsEnvName);
        }

        private static int GetDiscoveryThrottlerMaxPendingFiles()
        {
            var maxPendingFilesStr = Environment.GetEnvironmentVariable(DiscoveryThrottlerMaxPendingFilesEnvName);
            if (string.IsNullOrWhiteSpace(maxPendingFilesStr))
            {
                return DefaultThrottleMaxPendingFilesValue;
            }

            // Text such as abc, or a number outside the int range, fails TryParse and yields the
            // default of 5000.
            var maxPendingFilesParsed = int.TryParse(maxPendingFilesStr, out var parsedValue) ? parsedValue : DefaultThrottleMaxPendingFilesValue;

            // Value must be non-negative
            if (maxPendingFilesParsed >= 0)
            {
                return maxPendingFilesParsed;
            }

            // Negative settings such as -1 end here and get the default of 5000, while 0 is kept.
            return DefaultThrottleMaxPendingFilesValue;
        }

        private static TimeSpan GetDiscoveryThrottlerDelayMilliseconds()
        {
            var throttleDelayMilliseconds = Environment.GetEnvironmentVariable(DiscoveryThrottlerDelayMillisecondsEnvName);

            if (string.IsNullOrWhiteSpace(throttleDelayMilliseconds))
            {
                return TimeSpan.FromMilliseconds(DefaultThrottleDelayMillisecondsValue);
            }

            // Unlike the other integer settings there is no range check, so the parsed number of
            // milliseconds is used as given; for example, 30000 gives a 30-second base delay.
            var delayValue = int.TryParse(throttleDelayMilliseconds, out var parsedDelayMs) ? parsedDelayMs : DefaultThrottleDelayMillisecondsValue;

            return TimeSpan.FromMilliseconds(delayValue);
        }

        private static int GetDiscoveryThrottlerMaxRetryAttempts()
        {
            var discoveryThrottlerMaxRetryAttemptsStr = Environment.GetEnvironmentVariable(DiscoveryThrottlerMaxRetryAttemptsEnvName);

            if (string.IsNullOrWhiteSpace(discoveryThrottlerMaxRetryAttemptsStr))
            {
                return DefaultThrottlerMaxRetryAttempts;
            }

            // Unparsable text gives the default of 10 attempts.
            var discoveryThrottlerMaxRetryAttemptsParsed = int.TryParse(discoveryThrottlerMaxRetryAttemptsStr, out var parsedDelayRmm) ? parsedDelayRmm : DefaultThrottlerMaxRetryAttempts;

            // Value must be at least 1
            if (discoveryThrottlerMaxRetryAttemptsParsed >= 1)
            {
                return discoveryThrottlerMaxRetryAttemptsParsed;
            }

            // Zero or negative settings also get 10, so at least one retry is always configured.
            return DefaultThrottlerMaxRetryAttempts;
        }

        private static int GetDiscoveryThrottlerMaxDelayMinutes()
        {
            var maxDelaySecondsStr = Environment.GetEnvironmentVariable(DiscoveryThrottlerMaxDelayMinutesEnvName);

            if (string.IsNullOrWhiteSpace(maxDelaySecondsStr))
            {
                return DefaultThrottlerMaxDelayMinutes;
            }

            // The number is taken as whole minutes and later converted with TimeSpan.FromMinutes
            // to become the pipelines' MaxDelay.
            var discoveryThrottlerMaxDelayMinutesParsed = int.TryParse(maxDelaySecondsStr, out var parsedDelayRmm) ? parsedDelayRmm : DefaultThrottlerMaxDelayMinutes;

            // Value must be at least 1
            if (discoveryThrottlerMaxDelayMinutesParsed >= 1)
            {
                return discoveryThrottlerMaxDelayMinutesParsed;
            }

            // Values below 1, such as 0, get the default of 10 minutes.
            return DefaultThrottlerMaxDelayMinutes;
        }

        private static int GetDiscoveryThrottlerNotScannedMaxPendingFiles()
        {
            var maxPendingFilesStr = Environment.GetEnvironmentVariable(DiscoveryThrottlerNotScannedMaxPendingFilesEnvName);
            if (string.IsNullOrWhiteSpace(maxPendingFilesStr))
            {
                return DefaultThrottlerNotScannedMaxPendingFilesValue;
            }

            // Follows the same rules as the ready-for-scan limit but with a default of 50000:
            // blank, unparsable or negative text gives 50000, and 0 is kept.
            var maxPendingFilesParsed = int.TryParse(maxPendingFilesStr, out var parsedValue) ? parsedValue : DefaultThrottlerNotScannedMaxPendingFilesValue;

            // Value must be non-negative
            if (maxPendingFilesParsed >= 0)
            {
                return maxPendingFilesParsed;
            }

            return DefaultThrottlerNotScannedMaxPendingFilesValue;
        }
        
        private static int GetDiscoveryThrottlerRemediationCompletedMaxPendingFiles()
        {
            var maxPendingFilesStr = Environment.GetEnvironmentVariable(DiscoveryThrottlerRemediationCompletedMaxPendingFilesEnvName);
            if (string.IsNullOrWhiteSpace(maxPendingFilesStr))
            {
                return DefaultThrottlerRemediationCompletedMaxPendingFilesValue;
            }

            // Mirrors the not-scanned limit, with the same 50000 default and the same non-negative
            // rule.
            var maxPendingFilesParsed = int.TryParse(maxPendingFilesStr, out var parsedValue) ? parsedValue : DefaultThrottlerRemediationCompletedMaxPendingFilesValue;

            // Value must be non-negative
            if (maxPendingFilesParsed >= 0)
            {
                return maxPendingFilesParsed;
            }

            return DefaultThrottlerRemediationCompletedMaxPendingFilesValue;
        }

        private static bool GetPerformanceMode()
        {
            var performanceMode = Environment.GetEnvironmentVariable(PerformanceModeEnvName);
            if (string.IsNullOrWhiteSpace(performanceMode))
            {
                return DefaultPerformanceModeValue;
            }

            // bool.TryParse accepts only true or false, in any letter case, so text such as 1 or
            // yes turns the mode off.
            return bool.TryParse(performanceMode, out var result) && result;
        }
        
        private static bool GetExperimentalMetadataHashLookupScanning()
        {
            var experimentalMetadataHashLookupScanningMode = Environment.GetEnvironmentVariable(ExperimentalMetadataHashLookupScanningEnvName);
            if (string.IsNullOrWhiteSpace(experimentalMetadataHashLookupScanningMode))
            {
                return DefaultExperimentalMetadataHashLookupScanningValue;
            }

            // Parsed the same way as PerformanceMode: anything but a case-insensitive true leaves
            // the feature off.
            return bool.TryParse(experimentalMetadataHashLookupScanningMode, out var result) && result;
        }

        private static int GetFileDiscoveryDebounce()
        {
            var fileDiscoveryDebounceStr = Environment.GetEnvironmentVariable(FileDiscoveryDebounceEnvName);
            if (string.IsNullOrWhiteSpace(fileDiscoveryDebounceStr))
            {
                return DefaultFileDiscoveryDebounceValue;
            }

            // Unparsable text gives the default of 0.
            var fileDiscoveryDebounceParsed = int.TryParse(fileDiscoveryDebounceStr, out var parsedValue) ? parsedValue : DefaultFileDiscoveryDebounceValue;

            // Value must be non-negative
            if (fileDiscoveryDebounceParsed < 0)
            {
                return DefaultFileDiscoveryDebounceValue;
            }
            
            // Values are clamped to the range 0 to 3600: for example, -5 becomes 0 and 5000
            // becomes 3600.
            if (fileDiscoveryDebounceParsed > MaxFileDiscoveryDebounceValue)
            {
                return MaxFileDiscoveryDebounceValue;
            }

            return fileDiscoveryDebounceParsed;
        }

        private static TimeSpan GetGrpcBatchWatchdogTimeout()
        {
            var timeoutMinutesStr = Environment.GetEnvironmentVariable(GrpcBatchWatchdogTimeoutMinutesEnvName);

            if (string.IsNullOrWhiteSpace(timeoutMinutesStr))
            {
                // A blank variable gives 30 minutes.
                return TimeSpan.FromMinutes(DefaultGrpcBatchWatchdogTimeoutMinutes);
            }

            // Any parsed integer is accepted as minutes, including 0 or negative values, with no
            // clamping; unparsable text gives 30 minutes.
            if (int.TryParse(timeoutMinutesStr, out var timeoutMinutes))
            {
                return TimeSpan.FromMinutes(timeoutMinutes);
            }

            return TimeSpan.FromMinutes(DefaultGrpcBatchWatchdogTimeoutMinutes);
        }
    }
}
