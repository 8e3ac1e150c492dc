/*
 * Reads the service settings from process environment variables in the static constructor and
 * exposes them as read-only static properties. Every getter except the cloud deployment id falls
 * back to a default when its variable is missing or cannot be parsed. The values are fixed once
 * the class is first used, so later changes to the environment are not seen.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class EnvironmentVariable
{
    private const string TokenExpiryHoursEnvName = "TOKEN_EXPIRY_TIME_HOURS";

    private const string CloudDeploymentIdEnvName = "CLOUD_DEPLOYMENT_ID";
    private const string IdentityServiceUrlEnvName = "IDENTITY_SERVICE_URL";
    private const string IdentityServicePortEnvName = "IDENTITY_SERVICE_PORT";
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";
    private const string PerformanceModeEnvName = "PERFORMANCE_MODE";
    private const int DefaultExpiryHour = 1;
    private const int MaxTimeOfHours = 24;
    private const string DefaultIdentityServiceUrl = "http://127.0.0.1";
    private const int DefaultIdentityServicePort = 7001;
    private const bool DefaultMultiTenantEnabled = false;
    private const bool DefaultPerformanceModeValue = false;

    public static int TokenExpiryHours { get; }
    public static string CloudDeploymentId { get; }

    public static string IdentityServiceUrl { get; }
    public static int IdentityServicePort { get; }

    public static bool MultiTenantEnabled { get; }
    public static bool PerformanceMode { get; }

    static EnvironmentVariable()
    {
        TokenExpiryHours = GetTokenExpiryHours();
        CloudDeploymentId = GetCloudDeploymentId();
        IdentityServiceUrl = GetIdentityServiceUrl();
        IdentityServicePort = GetIdentityServicePort();
        MultiTenantEnabled = GetMultiTenantEnabled();
        PerformanceMode = GetPerformanceMode();
    }

    private static string GetCloudDeploymentId()
    {
        // Unlike the other getters, this one has no default. An unset variable yields null, and
        // the null-forgiving operator lets that null into the non-nullable property.
        return Environment.GetEnvironmentVariable(CloudDeploymentIdEnvName)!;
    }

    private static bool GetPerformanceMode()
    {
        var envValue = Environment.GetEnvironmentVariable(PerformanceModeEnvName);
        if (string.IsNullOrWhiteSpace(envValue))
        {
            return DefaultPerformanceModeValue;
        }

        // Only text that bool.TryParse reads as true enables the mode, and it accepts "true" in
        // any letter case. Text such as "yes" or "1" reads as false.
        return bool.TryParse(envValue, out var result) && result;
    }

    private static int GetTokenExpiryHours()
    {
        string? value = Environment.GetEnvironmentVariable(TokenExpiryHoursEnvName);

        // Unset or non-numeric text makes TryParse fail, so the one-hour default applies.
        bool result = int.TryParse(value, out int expiry);

        if (!result)
        {
            return DefaultExpiryHour;
        }

        // Only the upper bound is checked. A value of 48 is clamped to 24, 8 stays 8, and zero or
        // negative values pass through unchanged.
        return expiry <= MaxTimeOfHours ? expiry : MaxTimeOfHours;
    }

    private static string GetIdentityServiceUrl()
    {
        string? identityServiceUrl = Environment.GetEnvironmentVariable(IdentityServiceUrlEnvName);
        if(!string.IsNullOrWhiteSpace(identityServiceUrl))
        {
            return identityServiceUrl;
        }

        return DefaultIdentityServiceUrl;
    }

    private static int GetIdentityServicePort()
    {
        string? port = Environment.GetEnvironmentVariable(IdentityServicePortEnvName);

        bool result = int.TryParse(port, out int identityServicePort);

        if (result)
        {
            // The parsed value is returned as it is, for example "8080" gives 8080.
            return identityServicePort;
        }
        //default port
        return DefaultIdentityServicePort;
    }

    private static bool GetMultiTenantEnabled()
    {
        var envValue = Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName);
        if (string.IsNullOrWhiteSpace(envValue))
        {
            return DefaultMultiTenantEnabled;
        }

        // Same rule as performance mode: blank means the default, and any text other than a
        // case-insensitive "true" means false.
        return bool.TryParse(envValue, out var result) && result;
    }
}
