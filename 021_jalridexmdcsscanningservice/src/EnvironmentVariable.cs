/*
 * Reads the POLLY_RETRY_TIME environment variable once, on first use of the class, and exposes it
 * as a retry delay in seconds. A missing, blank or non-integer value falls back to 30.
 */
using System;

namespace jalridex.mdcs.scanning.service
{
    internal static class EnvironmentVariable
    {
        internal static int PollyRetryTime { get; }

        static EnvironmentVariable()
        {
            PollyRetryTime = GetPollyRetryTimeEnv();
        }

        private static int GetPollyRetryTimeEnv()
        {
            string pollyRetryTimeRawValue = Environment.GetEnvironmentVariable(PollyRetryTimeEnvName);

            if (string.IsNullOrWhiteSpace(pollyRetryTimeRawValue))
                return DefaultRetryTimeInSeconds;

            // Any integer is accepted as is, including zero or negative values.
            if (int.TryParse(pollyRetryTimeRawValue, out int pollyRetryTime))
                return pollyRetryTime;

            return DefaultRetryTimeInSeconds;
        }

        private const string PollyRetryTimeEnvName = "POLLY_RETRY_TIME";

        private const int DefaultRetryTimeInSeconds = 30;
    }
}
