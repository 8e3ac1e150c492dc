using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.statistics;

internal static class ScanProviderExtensions
{
    /// <summary>
    /// The most recently started completed instant or scheduled scan of the storage that started
    /// before the given scan; null when there is none.
    /// </summary>
    public static async Task<Scan?> GetPreviouslyCompletedScan(this IScanProvider scanProvider, string storageId, string scanId, CancellationToken cancellationToken = default)
    {
        var scans = (await scanProvider.GetScansByStorageId(storageId, cancellationToken).ConfigureAwait(false)).ToList();
        var current = scans.FirstOrDefault(s => s.Id == scanId);
        return scans
            .Where(s => s.Id != scanId
                        && s.ScanningState == ScanningState.Completed
                        && s.ScanType is ScanType.Instant or ScanType.Scheduled
                        && (current is null || s.StartTime < current.StartTime))
            .MaxBy(s => s.StartTime);
    }
}
