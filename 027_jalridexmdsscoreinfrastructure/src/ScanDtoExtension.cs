/*
 * Extension helpers that derive a processing type, a log template, a discovery pattern string and
 * a readable type label from a ScanDto.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public static class ScanDtoExtension
{
    public const string RtpName = "Real Time Process";
    public const string ScheduledScanName = "Scheduled Process";
    private const string InstantScanName = "Instant Process";

    /// <summary>
    /// Only RealTime maps to real-time processing; Instant, Scheduled and every other type map to
    /// OnDemand.
    /// </summary>
    public static ProcessingType GetProcessingType(this ScanDto scan) =>
        scan.ScanType == ScanType.RealTime
            ? ProcessingType.RealTime
            : ProcessingType.OnDemand;

    public static TemplateLog GetLogInfo(this ScanDto scanMessageBase)
    {
        // The order must match the template placeholders: the id, then the name or "N/A" when
        // null, then the readable type label.
        var values = new object[] { scanMessageBase.Id, scanMessageBase.Name ?? "N/A", scanMessageBase.GetScanType() };

        var logTemplate = new TemplateLog(
            "(ID: {scanId}, name: {scanName}, type: {scanType})",
            values);
        return logTemplate;
    }

    /// <summary>
    /// For example, an Id of 42 and an ExecutionId of 7 give "Scan-42-ExecutionId-7", and a null
    /// ExecutionId leaves that part empty.
    /// </summary>
    public static string GetDiscoveryScanPattern(this ScanDto scan) =>
        $"Scan-{scan.Id}-ExecutionId-{scan.ExecutionId}";

    /// <summary>
    /// Enum values not listed fall back to their member name.
    /// </summary>
    private static string GetScanType(this ScanDto scan) =>
        scan.ScanType switch
        {
            ScanType.Instant => InstantScanName,
            ScanType.Scheduled => ScheduledScanName,
            ScanType.RealTime => RtpName,
            _ => scan.ScanType.ToString()
        };
}
