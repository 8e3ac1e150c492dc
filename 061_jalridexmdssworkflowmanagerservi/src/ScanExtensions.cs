/*
 * Extension helpers that turn a Scan into display strings, a structured log template, a discovery
 * pattern and a ScanDto. The three labels serve both as the type name and as the fallback display
 * name. As a result, GetLogInfo shows the scan's own name beside a fixed type label.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal static class ScanExtensions
{
    /// <summary>
    /// Shared by GetScanName and GetScanType, so changing one renames both the type label and the
    /// fallback name for that scan type.
    /// </summary>
    public const string RtpName = "Real Time Process";
    public const string ScheduledScanName = "Scheduled Process";
    private const string InstantScanName = "Instant Process";

    public static TemplateLog GetLogInfo(this Scan scan)
    {
        // Arguments are positional and must stay in the order of the five placeholders: name,
        // type, start time, Id, execution Id.
        return new TemplateLog(
            "(name: {scanName}; type: {scanType}; startTime: {scanStartTime}; ID: {scanId}; ExecutionId: {executionId}) ",
            new object[]
            {
                scan.GetScanName(),
                scan.GetScanType(),
                scan.StartTime,
                scan.Id,
                scan.ExecutionId
            });
    }

    public static string GetScanName(this Scan scan)
    {
        // A null, empty or whitespace Name falls back to the type label, e.g. a Scheduled scan
        // named "  " yields "Scheduled Process"; any other enum value yields its ToString text.
        return scan.ScanType switch
        {
            ScanType.Instant => string.IsNullOrWhiteSpace(scan.Name) ? InstantScanName : scan.Name,
            ScanType.Scheduled => string.IsNullOrWhiteSpace(scan.Name) ? ScheduledScanName : scan.Name,
            ScanType.RealTime => string.IsNullOrWhiteSpace(scan.Name) ? RtpName : scan.Name,
            _ => scan.ScanType.ToString()
        };
    }

    private static string GetScanType(this Scan scan)
    {
        return scan.ScanType switch
        {
            ScanType.Instant => InstantScanName,
            ScanType.Scheduled => ScheduledScanName,
            ScanType.RealTime => RtpName,
            _ => scan.ScanType.ToString()
        };
    }

    public static string GetDiscoveryScanPattern(this Scan scan)
    {
        // For Id "a1" and ExecutionId "e7" this yields "Scan-a1-ExecutionId-e7".
        return $"Scan-{scan.Id}-ExecutionId-{scan.ExecutionId}";
    }

    public static ScanDto ToScanDto(this Scan scan)
    {
        return new ScanDto
        {
            Id = scan.Id,
            Name = scan.Name,
            StorageId = scan.StorageId,
            ScanType = scan.ScanType,
            StartTime = scan.StartTime,
            StopTime = scan.StopTime,
            ScanPartition = scan.ScanPartition,
            WorkflowId = scan.WorkflowId,
            ExecutionId = scan.ExecutionId,
            DiscoveryState = scan.DiscoveryState,
            ScanningState = scan.ScanningState,
            Errors = scan.Errors,
            ScanConfigDto = new ScanConfigDto
            {
                RealTimeScanConfig = new RealTimeScanConfigDto
                {
                    IsEnabled = scan.RealTimeIsEnabled,
                    StartDate = scan.RealTimeStartDate,
                    HandlingType = scan.RealTimeHandlingType
                }
            },
            Priority = scan.Priority,
            AdditionalProperties = scan.AdditionalProperties,
            UserId = scan.UserId,
            ScanScheduleId = scan.ScanScheduleId,
            TenantId = scan.TenantId
        };
    }
}
