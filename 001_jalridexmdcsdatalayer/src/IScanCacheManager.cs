using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    /// <summary>
    /// Works at the scan level: Set takes a whole Scan, and deletes report only a bool.
    /// IScanCacheProvider instead exposes per-document upsert and compute, and its delete reports a
    /// DbDeleteResult.
    /// </summary>
    public interface IScanCacheManager
    {
        /// <summary>
        /// Fetches the cache data for multiple scans
        /// </summary>
        /// <param name="scanIds">The IDs of the scans to fetch cache data for</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>The cache data of the requested scans</returns>
        Task<IEnumerable<ScanCache>> GetAll(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Computes and stores the cache data for a scan
        /// </summary>
        /// <param name="scan">The scan to calculate cache for</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if cache was successfully set, false otherwise</returns>
        Task<bool> Set(Scan scan, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes cache data for the specified scan IDs
        /// </summary>
        /// <param name="scanIds">The IDs of the scans to remove cache for</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>True if caches were successfully deleted, false otherwise</returns>
        Task<bool> DeleteByScanIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
    }
}
