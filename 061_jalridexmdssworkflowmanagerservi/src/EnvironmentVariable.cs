/*
 * Reads two integer settings from process environment variables once, when the class is first
 * used, and exposes them as static read-only properties. Later changes to the variables are not
 * seen by the running process, and values that fail integer parsing fall back to built-in
 * defaults.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class EnvironmentVariable
{
    private const string CloudRtpPollingLimitEnvName = "CLOUD_RTP_POLLING_LIMIT";
    private const int DefaultCloudRtpPollingLimit = 5;

    /// <summary>
    /// Set once by the static initializer. Any value that int.TryParse accepts, including zero or a
    /// negative number, is used unchanged; otherwise the value is 5.
    /// </summary>
    public static int CloudRtpPollingLimit { get; } = GetCloudRtpPollingLimit();

    private const string ExecutorHeartbeatIntervalSecondsEnvName = "EXECUTOR_HEARTBEAT_INTERVAL_SECONDS";
    private const int DefaultExecutorHeartbeatIntervalSeconds = 15;
    public static int ExecutorHeartbeatIntervalSeconds { get; } = GetExecutorHeartbeatIntervalSeconds();

    private static int GetCloudRtpPollingLimit()
    {
        if (int.TryParse(Environment.GetEnvironmentVariable(CloudRtpPollingLimitEnvName), out var result))
        {
            return result;
        }

        return DefaultCloudRtpPollingLimit;
    }

    private static int GetExecutorHeartbeatIntervalSeconds()
    {
        if (!int.TryParse(Environment.GetEnvironmentVariable(ExecutorHeartbeatIntervalSecondsEnvName), out var result))
        {
            return DefaultExecutorHeartbeatIntervalSeconds;
        }

        // Zero and negative intervals are rejected. For example, "0" or "-3" yields the default of
        // 15 seconds, while "30" yields 30.
        if(result < 1)
        {
            return DefaultExecutorHeartbeatIntervalSeconds;
        }

        return result;
    }
}
