/*
 * Reads remediation settings from process environment variables once, in the type initializer, and
 * exposes them as read-only static properties, so a variable changed after the class is first
 * touched has no effect. The retry count is read by its own property initializer, which runs
 * before the static constructor body. Each of the other six values is filled by one private
 * helper. Every helper falls back to a fixed value when its variable is unset, blank or
 * unparsable.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.remediations
{
    [ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
    public static class EnvironmentVariable
    {
        private const string PollyRemediationsRetryTimeEnvName = "POLLY_POST_ACTION_RETRY_TIME";
        private const string ExperimentalMetadataHashLookupScanningEnvName = "EXPERIMENTAL_METADATA_HASH_LOOKUP_SCANNING";
        private const string AmazonSdkTransferUtilityConcurrentRequestsEnvName = "AMAZONSDK_TRANSFER_UTILITY_CONCURRENT_REQUESTS";
        private const string DeleteOriginalOnMoveRemediationFailureEnvName = "DELETE_OBJECT_ON_MOVE_REMEDIATION_FAILURE";
        private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
        private const string DeleteFileVersionsAfterReplaceEnvName = "DELETE_FILE_VERSIONS_AFTER_REPLACE";
        private const int DefaultPostActionRetryTimeInSeconds = 30;
        private const int DefaultAmazonSdkTransferUtilityConcurrentRequests = 10;
        /// <summary>
        /// These are the defaults used when the matching variable is unset or blank. The
        /// move-failure flag has no constant and simply defaults to false.
        /// </summary>
        private const bool DefaultExperimentalMetadataHashLookupScanningValue = false;
        private const bool DefaultDeleteFileVersionsAfterReplaceValue = false;
        private const bool DefaultPerformanceModeValue = false;


        public static int PollyRemediationRetryTime { get; }
        /// <summary>
        /// Unlike the other settings, this variable name is written inline. A value that fails to
        /// parse or is negative yields 3, while 0 is accepted: "-1" gives 3 and "0" gives 0.
        /// </summary>
        public static int PollyRemediationRetryCount { get; } =
            int.TryParse(Environment.GetEnvironmentVariable("POLLY_REMEDIATION_RETRY_COUNT"), out var count) && count >= 0 ? count : 3;
        public static int AmazonSdkTransferUtilityConcurrentRequests { get; }
        public static bool DeleteOriginalOnMoveRemediationFailure { get; }
        public static bool DeleteFileVersionsAfterReplace { get; }
        public static bool ExperimentalMetadataHashLookupScanning { get; }
        public static bool PerformanceMode { get; }


        static EnvironmentVariable()
        {
            PollyRemediationRetryTime = GetPollyRemediationsRetryTimeEnv();
            AmazonSdkTransferUtilityConcurrentRequests = GetAmazonSdkTransferUtilityConcurrentRequestsEnv();
            DeleteOriginalOnMoveRemediationFailure = GetDeleteOriginalOnMoveRemediationFailureEnv();
            ExperimentalMetadataHashLookupScanning = GetExperimentalMetadataHashLookupScanning();
            PerformanceMode = GetPerformanceMode();
            DeleteFileVersionsAfterReplace = GetDeleteFileVersionsAfterReplaceEnv();
        }

        private static bool GetExperimentalMetadataHashLookupScanning()
        {
            string experimentalMetadataHashLookupScanning = Environment.GetEnvironmentVariable(ExperimentalMetadataHashLookupScanningEnvName);

            // bool.TryParse ignores case and surrounding whitespace, so "TRUE" enables the flag
            // while "1" or "yes" leave it false.
            return string.IsNullOrWhiteSpace(experimentalMetadataHashLookupScanning)
                ? DefaultExperimentalMetadataHashLookupScanningValue
                : bool.TryParse(experimentalMetadataHashLookupScanning, out bool result) && result;
        }

        private static int GetPollyRemediationsRetryTimeEnv()
        {
            string pollyRemediationsRetryTimeEnv = Environment.GetEnvironmentVariable(PollyRemediationsRetryTimeEnvName);
            // Null, empty and whitespace-only values all return the 30-second default before any
            // parsing.
            if (string.IsNullOrWhiteSpace(pollyRemediationsRetryTimeEnv))
            {
                return DefaultPostActionRetryTimeInSeconds;
            }

            // Any parsed integer is returned unchanged, with no lower bound: "abc" gives 30 and
            // "-5" gives -5.
            return int.TryParse(pollyRemediationsRetryTimeEnv, out int result)
                ? result
                : DefaultPostActionRetryTimeInSeconds;
        }

        private static int GetAmazonSdkTransferUtilityConcurrentRequestsEnv()
        {
            string amazonSdkTransferUtilityConcurrentRequestsEnv = Environment.GetEnvironmentVariable(AmazonSdkTransferUtilityConcurrentRequestsEnvName);
            if (string.IsNullOrWhiteSpace(amazonSdkTransferUtilityConcurrentRequestsEnv))
            {
                return DefaultAmazonSdkTransferUtilityConcurrentRequests;
            }

            // Values below 1 fall back to the default: "0" gives 10 and "4" gives 4.
            return int.TryParse(amazonSdkTransferUtilityConcurrentRequestsEnv, out int result)
                ? result >= 1
                    ? result
                    : DefaultAmazonSdkTransferUtilityConcurrentRequests
                : DefaultAmazonSdkTransferUtilityConcurrentRequests;
        }

        private static bool GetDeleteOriginalOnMoveRemediationFailureEnv()
        {
            string deleteOriginalOnMoveRemediationFailureEnv = Environment.GetEnvironmentVariable(DeleteOriginalOnMoveRemediationFailureEnvName);
            // An unset, blank or non-boolean value all give false, the same as an explicit
            // "false".
            return !string.IsNullOrWhiteSpace(deleteOriginalOnMoveRemediationFailureEnv)
                && bool.TryParse(deleteOriginalOnMoveRemediationFailureEnv, out bool result) && result;
        }

        private static bool GetPerformanceMode()
        {
            string performanceMode = Environment.GetEnvironmentVariable(PerformanceModeEnvName);

            // Same rules as the metadata hash lookup flag: only a value that bool.TryParse reads
            // as true enables it.
            return string.IsNullOrWhiteSpace(performanceMode)
                ? DefaultPerformanceModeValue
                : bool.TryParse(performanceMode, out bool result) && result;
        }

        private static bool GetDeleteFileVersionsAfterReplaceEnv()
        {
            string deleteFileVersionsAfterReplaceEnv = Environment.GetEnvironmentVariable(DeleteFileVersionsAfterReplaceEnvName);

            if (string.IsNullOrWhiteSpace(deleteFileVersionsAfterReplaceEnv))
            {
                return DefaultDeleteFileVersionsAfterReplaceValue;
            }

            // Unlike the other flags, this one is numeric: any nonzero integer enables it. So "2"
            // gives true, while "0" and "true" give false.
            return int.TryParse(deleteFileVersionsAfterReplaceEnv, out int result) && result != 0;
        }

    }
}
