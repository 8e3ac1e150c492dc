using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Real-time scan writes used by the configure handler, built on the repository's update by id.
/// </summary>
internal static class ScanRepositoryRtpExtensions
{
    public static Task<bool> StopRtpScan(this IScanRepository scanRepository, string scanId, CancellationToken cancellationToken) =>
        scanRepository.Update(scanId, calls => calls
            .SetProperty(s => s.ScanningState, ScanningState.Cancelled)
            .SetProperty(s => s.DiscoveryState, DiscoveryState.Stopped), cancellationToken);

    /// <summary>
    /// Writes the requested priority, enabled flag, handling type and start date onto the storage's
    /// real-time scan; absent values keep the stored ones.
    /// </summary>
    public static async Task<bool> ConfigureRtp(this IScanRepository scanRepository, ConfigureRtpScanCommandRequest request, CancellationToken cancellationToken)
    {
        var rtpScan = (await scanRepository.GetByEventFilter(new GetScanEventFilter
        {
            ScanId = request.ScanId == null ? null : [request.ScanId],
            StorageId = request.Storage.Id,
            ScanType = [ScanType.RealTime]
        }, cancellationToken)).Scans.FirstOrDefault();
        if (rtpScan == null)
        {
            return false;
        }

        var dto = request.ConfigureRtpScanDto;
        var realTime = dto.ScanConfigDto.RealTimeScanConfig;
        return await scanRepository.Update(rtpScan.Id, calls => calls
            .SetProperty(s => s.Priority, s => dto.Priority ?? s.Priority)
            .SetProperty(s => s.RealTimeIsEnabled, realTime.IsEnabled)
            .SetProperty(s => s.RealTimeHandlingType, realTime.HandlingType)
            .SetProperty(s => s.RealTimeStartDate, s => realTime.StartDate ?? s.RealTimeStartDate), cancellationToken);
    }
}
