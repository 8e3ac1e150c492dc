/*
 * Builds a scan DTO from three sources: the scan itself, separately computed file statistics, and
 * an optional previous/next sequence.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Scan = jalridex.mdcs.models.Scan;

namespace jalridex.mdcs.api.gateway
{
    internal static class ScanToScanDtoConverter
    {
        /// <summary>
        /// Generates a new ScanDto object based on a Scan instance.
        /// </summary>
        /// <param name="scan"></param>
        /// <param name="scanStatistics"></param>
        /// <param name="scanSequence"></param>
        /// <returns>New ScanDto object</returns>
        public static ScanDto Convert(Scan scan, ScanStatisticsResult scanStatistics, ScanSequenceResult? scanSequence = null)
        {
            // File counts come from scanStatistics rather than from the scan, so the caller must
            // compute them for this same scan. ScanType is sent as its enum name, and ScanStats
            // goes through its own converter. The sequence DTO is always created. Without a
            // scanSequence both ids are null, so clients can read the fields without a null check
            // on the object.
            return new ScanDto
            {
                Id = scan.Id,
                Name = scan.Name,
                StartTime = scan.StartTime,
                StopTime = scan.StopTime,
                ScanType = scan.ScanType.ToString(),
                ScanningState = scan.ScanningState,
                ScanStatusDto = new ScanStatusDto
                {
                    PendingFilesCount = scanStatistics.PendingFilesCount,
                    TotalFilesCount = scanStatistics.TotalFilesCount,
                    AllowedFilesCount = scanStatistics.AllowedFilesCount,
                    BlockedFilesCount = scanStatistics.BlockedFilesCount,
                    ProcessingFailedCount = scanStatistics.ProcessingFailedCount,
                    ProcessedFilesCount = scanStatistics.ProcessedFilesCount
                },
                ScanStatsDto = ComplianceViolationsAndSecurityAlertsStatsToScanStatsDtoConverter.Convert(scan.ScanStats),
                ScanSequenceDto = new ScanSequenceDto
                {
                    PreviousScanId = scanSequence?.PreviousScanId,
                    NextScanId = scanSequence?.NextScanId
                }
            };
        }
    }
}
