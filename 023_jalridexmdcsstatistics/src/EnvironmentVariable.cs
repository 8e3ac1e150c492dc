/*
 * Reads MULTI_TENANT_ENABLED once, in the static constructor, and caches it in MultiTenantEnabled,
 * so later changes to the variable are not seen by the running process.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.statistics;

[ExcludeFromCodeCoverage(Justification = "Static environment variable holder with no business logic; testing requires process-level env var manipulation which causes test isolation issues.")]
internal static class EnvironmentVariable
{
    private const string MultiTenantEnabledEnvName = "MULTI_TENANT_ENABLED";

    private const bool DefaultMultiTenantEnabled = false;

    static EnvironmentVariable()
    {
        MultiTenantEnabled = GetMultiTenantEnabled();
    }

    public static bool MultiTenantEnabled { get; }

    private static bool GetMultiTenantEnabled()
    {
        string? s = Environment.GetEnvironmentVariable(MultiTenantEnabledEnvName);
        // "true" in any letter case gives true; "false", "1" or "yes" give false, and an unset or
        // blank value falls back to the default of false.
        return !string.IsNullOrWhiteSpace(s)
            ? (bool.TryParse(s, out bool b) && b) : DefaultMultiTenantEnabled;
    }
}
