/*
 * Reads from the environment how long a MetaDefender core stays marked unavailable, falling back
 * to five minutes.
 */
using System;

namespace jalridex.mdcs.load.balancer.service
{
    internal static class EnvironmentVariable
    {
        private const string MetaDefenderCoreUnavailableTimeEnv = "LOAD_BALANCER_MD_CORE_UNAVAILABLE_TIME";
        private static readonly TimeSpan DefaultUnavailableTime = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Evaluated once, when the class is first used, so a later change to the environment
        /// variable has no effect while the process runs.
        /// </summary>
        public static TimeSpan MetaDefenderCoreUnavailableTime { get; } = GetMetaDefenderCoreUnavailableTime();

        private static TimeSpan GetMetaDefenderCoreUnavailableTime()
        {
            string? unavailableTimeEnv = Environment.GetEnvironmentVariable(MetaDefenderCoreUnavailableTimeEnv);
            if (string.IsNullOrWhiteSpace(unavailableTimeEnv))
            {
                return DefaultUnavailableTime;
            }

            // The value is a whole number of minutes: "10" gives 10 minutes, while "1.5" or "abc"
            // fail to parse and give the 5-minute default; "0" or a negative number is accepted as
            // it is.
            if (int.TryParse(unavailableTimeEnv, out int unavailableTimeMinutes))
            {
                return TimeSpan.FromMinutes(unavailableTimeMinutes);
            }

            return DefaultUnavailableTime;
        }
    }
}
