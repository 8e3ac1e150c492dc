/*
 * Shared string literals for reading scan hits and reporting allowed, blocked or
 * sanitization-failed results.
 */
namespace jalridex.mdss.core.infrastructure;

public static class CoreScanResultConstants
{
    /// <summary>
    /// As const fields these strings are compiled into each caller, so changing one needs callers
    /// rebuilt.
    /// </summary>
    public const string HitsPropertyName = "Hits";
    public const string HitCcnName = "ccn";
    public const string HitSsnName = "ssn";
    public const string BlockedProcessInfoResult = "Blocked";
    public const string AllowedProcessInfoResult = "Allowed";

    // Remediation failed: Marking file as 'Sanitization Failed'
    public const string SanitizationFailed = "Sanitization Failed";
}
