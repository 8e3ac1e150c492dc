/*
 * Builds display strings that identify scans in logs and audit logs. GetScanName prefers a scan's
 * own name for instant and scheduled scans, while GetScanType always gives the fixed label for the
 * type.
 */
namespace jalridex.mdcs.models
{
    public static class ScanExtensions
    {
        public const string RtpScanName = "Real Time Processing";
        private const string FileProcessScanName = "File Processing";
        private const string InstantScanName = "Instant Processing";
        private const string ScheduledScanName = "Scheduled Processing";


        /// <summary>
        /// For example, a scheduled scan named "Nightly" gives "Nightly (Type: Scheduled
        /// Processing; StartTime: …; Id: …)". An unnamed scheduled scan shows "Scheduled
        /// Processing" in both places.
        /// </summary>
        public static string GetLogInfo(this Scan scan)
            => $"{GetScanName(scan)} (Type: {GetScanType(scan)}; StartTime: {scan.StartTime}; Id: {scan.Id})";

        internal static string GetAuditLogInfo(this Scan scan)
            => GetScanName(scan) + " (Id: " + scan.Id + ")";
        
        /// <summary>
        /// NewFiles and ProcessFile scans ignore Name, and any enum value not listed falls back to
        /// its enum name.
        /// </summary>
        internal static string GetScanName(this Scan scan) => scan.ScanType switch
        {
            ScanType.Instant => string.IsNullOrEmpty(scan.Name) ? InstantScanName : scan.Name,
            ScanType.Scheduled => string.IsNullOrEmpty(scan.Name) ? ScheduledScanName : scan.Name,
            ScanType.NewFiles => RtpScanName,
            ScanType.ProcessFile => FileProcessScanName,
            _ => scan.ScanType.ToString()
        };

        private static string GetScanType(this Scan scan) => scan.ScanType switch
        {
            ScanType.Instant => InstantScanName,
            ScanType.Scheduled => ScheduledScanName,
            ScanType.NewFiles => RtpScanName,
            ScanType.ProcessFile => FileProcessScanName,
            _ => scan.ScanType.ToString()
        };
    }
}
