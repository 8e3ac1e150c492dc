/*
 * Reads deployment settings from process environment variables once, through the static
 * constructor and a field initializer, and exposes them as read-only static properties. The logger
 * builder reads ProductName as the syslog app name and uses the TLS certificate variable name. The
 * product name is taken as is, while both boolean flags fall back to false when they are missing,
 * blank or unparseable.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
public static class EnvironmentVariable
{
    // Environment variable name for the product name
    private const string ProductNameEnvName = "PRODUCT_NAME";
    private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
    public const string ExternalLoggerTcpTlsIgnoreCertificatesEnvName = "EXTERNAL_LOGGER_TCP_TLS_IGNORE_CERTIFICATES";

    private const bool DefaultPerformanceModeValue = false;

    public static string ProductName { get; }
    public static bool PerformanceMode { get; }
    /// <summary>
    /// bool.TryParse accepts only "true" or "false", in any letter case, so values such as "1" or
    /// "yes" leave the flag false.
    /// </summary>
    public static bool MultiTenantEnabled { get; } = bool.TryParse(Environment.GetEnvironmentVariable("MULTI_TENANT_ENABLED"), out var enabled) && enabled;

    static EnvironmentVariable()
    {
        // ProductName can hold null when PRODUCT_NAME is unset, because GetProductName returns
        // string?.
        ProductName = GetProductName();
        PerformanceMode = GetPerformanceMode();
    }

    private static string? GetProductName()
    {
        return Environment.GetEnvironmentVariable(ProductNameEnvName);
    }

    private static bool GetPerformanceMode()
    {
        string? resGeoReplicationEnabled = Environment.GetEnvironmentVariable(PerformanceModeEnvName);

        if (string.IsNullOrWhiteSpace(resGeoReplicationEnabled))
        {
            return DefaultPerformanceModeValue;
        }

        // Any text that does not parse, such as "on", counts as false, the same as the default.
        bool ok = bool.TryParse(resGeoReplicationEnabled, out var result);
        return ok && result;
    }
}
