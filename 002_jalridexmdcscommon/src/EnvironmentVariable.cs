/*
 * Reads APP_LOG_LEVEL once, in the static constructor, into LogLevel, falling back to Information
 * when it is unset, blank or not a valid LogLevel.
 */
using System;

namespace jalridex.mdcs.common
{
    internal static class EnvironmentVariable
    {
        private const string LogLevelEnvName = "APP_LOG_LEVEL";
        internal static LogLevel LogLevel { get; }

        static EnvironmentVariable()
        {
            LogLevel = ParseLogLevel();
        }

        private static LogLevel ParseLogLevel()
        {
            var logLeveLStr = Environment.GetEnvironmentVariable(LogLevelEnvName);

            if (logLeveLStr.IsNullOrWhiteSpace())
            {
                return LogLevel.Information; 
            }

            // The true argument makes parsing ignore case, so "debug" and "Debug" give the same
            // level.
            if (Enum.TryParse(logLeveLStr, true, out LogLevel logLevel))
            {
                return logLevel;
            }

            return LogLevel.Information;
        }
    }
}
