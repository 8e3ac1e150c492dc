/*
 * String names used with core scan results: the Hits property, its ccn and ssn hit names, and the
 * blocked, allowed and sanitization-failed labels.
 */
namespace jalridex.mdcs.models;

public static class CoreScanResultConstants
{
    public const string HitsPropertyName = "Hits";
    public const string HitCcnName = "ccn";
    public const string HitSsnName = "ssn";

    public const string BlockedProcessInfoResult = "Blocked";
    public const string AllowedProcessInfoResult = "Allowed";
    public const string SanitizationFailed = "Sanitization Failed";
}
