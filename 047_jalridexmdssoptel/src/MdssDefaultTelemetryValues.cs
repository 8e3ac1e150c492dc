/*
 * Holds fallback names, a version and unit strings as constants; NamingRules and
 * VersionFormatValidator return the name and version defaults unchanged for blank input, so these
 * keep their capitals while validated names are lowercased.
 */
namespace jalridex.mdss.optel;

internal static class MdssDefaultTelemetryValues
{
    public const string DefaultMeterName = "DefaultMeter";
    public const string DefaultActivitySourceName = "DefaultActivitySource";
    public const string DefaultVersion = "1.0.0";
    public const string DefaultServiceName = "UnknownService";
    public const string DefaultSdkName = "UnknownSDK";
    public const long MinimumScanDuration = 500L; // ms
    public const string ServiceNameTag = "service.name";

    // BlockingReason attribute
    public const string EmptyBlockingReason = "Unknown";

    // Units
    public const string UnitTypeFile = "files";
    public const string UnitTypeMs = "ms";
    public const string Scans = "scans";
    public const string Percentage = "percentage";
}
