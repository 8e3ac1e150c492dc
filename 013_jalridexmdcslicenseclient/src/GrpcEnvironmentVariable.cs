/*
 * Reads gRPC keep-alive and retry settings for the license client from environment variables,
 * falling back to built-in defaults when a variable is unset or blank. The static constructor
 * resolves all six values once through four typed helpers. The results are exposed as read-only
 * properties that stay fixed for the lifetime of the process. Later changes to the environment are
 * not seen.
 */
using System;

namespace jalridex.mdcs.license.client;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class GrpcEnvironmentVariable
{
    // keep alive ping delay
    // ref. https://learn.microsoft.com/en-us/aspnet/core/grpc/keepalive?view=aspnetcore-9.0
    private const string KeepAlivePingDelay = "GRPC_LICENSE_KEEPALIVE_PING_DELAY_SECONDS";
    private const string KeepAlivePingTimeout = "GRPC_LICENSE_KEEPALIVE_PING_TIMEOUT_SECONDS";

    // Retry
    private const string RetryMaxAttempts = "GRPC_LICENSE_RETRY_MAX_ATTEMPTS";
    private const string RetryInitialBackoff = "GRPC_LICENSE_RETRY_INITIAL_BACKOFF_MS";
    private const string RetryMaxBackoff = "GRPC_LICENSE_RETRY_MAX_BACKOFF_SECONDS";
    private const string RetryBackoffMultiplier = "GRPC_LICENSE_RETRY_BACKOFF_MULTIPLIER";

    // Default values for environment variables
    private const int DefaultKeepAlivePingTimeoutSeconds = 60;
    private const int DefaultKeepAlivePingDelaySeconds = 10;

    /// <summary>
    /// The backoff defaults use mixed units: initial backoff is in milliseconds and max backoff is
    /// in seconds, matching the suffixes of the variable names above.
    /// </summary>
    private const int DefaultRetryInitialBackoffMs = 200;
    private const int DefaultRetryMaxAttempts = 3;
    private const double DefaultRetryBackoffMultiplier = 2;
    private const int DefaultRetryMaxBackoffSeconds = 2;


    /// <summary>
    /// Runs once, on first access to the class. A set but non-numeric variable makes int.Parse or
    /// double.Parse throw. That surfaces as a TypeInitializationException, and the class is then
    /// unusable for the rest of the process.
    /// </summary>
    static GrpcEnvironmentVariable()
    {
        KeepAlivePingDelayTimeSpan = GetTimeSpanFromSeconds(KeepAlivePingDelay, DefaultKeepAlivePingDelaySeconds);
        KeepAlivePingTimeoutTimeSpan = GetTimeSpanFromSeconds(KeepAlivePingTimeout, DefaultKeepAlivePingTimeoutSeconds);

        GrpcRetryMaxAttempts = GetInt(RetryMaxAttempts, DefaultRetryMaxAttempts);
        // For example, GRPC_LICENSE_RETRY_INITIAL_BACKOFF_MS=500 gives 0.5 s, while leaving it
        // unset gives 200 ms.
        GrpcRetryInitialBackoff = GetTimeSpanFromMs(RetryInitialBackoff, DefaultRetryInitialBackoffMs);
        GrpcRetryMaxBackoff = GetTimeSpanFromSeconds(RetryMaxBackoff, DefaultRetryMaxBackoffSeconds);
        // double.Parse uses the current culture, so the accepted decimal separator for the
        // multiplier depends on the process culture.
        GrpcRetryBackoffMultiplier = GetDouble(RetryBackoffMultiplier, DefaultRetryBackoffMultiplier);
    }

    public static TimeSpan KeepAlivePingDelayTimeSpan { get; }
    public static TimeSpan KeepAlivePingTimeoutTimeSpan { get; }

    public static int GrpcRetryMaxAttempts { get; }
    public static TimeSpan GrpcRetryInitialBackoff { get; }
    public static TimeSpan GrpcRetryMaxBackoff { get; }
    public static double GrpcRetryBackoffMultiplier { get; }

    private static int GetInt(string name, int defaultValue)
    {
        var gvRetryMaxAttempt = Environment.GetEnvironmentVariable(name);

        // Whitespace-only values count as unset. Any other value must be an integer, or parsing
        // throws.
        return !string.IsNullOrWhiteSpace(gvRetryMaxAttempt) ? int.Parse(gvRetryMaxAttempt) : defaultValue;
    }

    private static double GetDouble(string name, double defaultValue)
    {
        var gvRetryMaxAttempt = Environment.GetEnvironmentVariable(name);

        return !string.IsNullOrWhiteSpace(gvRetryMaxAttempt) ? double.Parse(gvRetryMaxAttempt) : defaultValue;
    }

    private static TimeSpan GetTimeSpanFromSeconds(string name, int defaultSeconds)
    {
        var gcPingTimeout = Environment.GetEnvironmentVariable(name);

        // The value is read as whole seconds, so a fractional value such as 1.5 fails int.Parse.
        return !string.IsNullOrWhiteSpace(gcPingTimeout) ?
            TimeSpan.FromSeconds(int.Parse(gcPingTimeout)) : TimeSpan.FromSeconds(defaultSeconds);
    }

    private static TimeSpan GetTimeSpanFromMs(string name, int defaultMs)
    {
        var gcPingTimeout = Environment.GetEnvironmentVariable(name);

        // The value is read as whole milliseconds; for example, 1500 becomes 1.5 s.
        return !string.IsNullOrWhiteSpace(gcPingTimeout) ?
            TimeSpan.FromMilliseconds(int.Parse(gcPingTimeout)) : TimeSpan.FromMilliseconds(defaultMs);
    }
}
