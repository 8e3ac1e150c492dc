/*
 * Declares storage for per-scan cache records. Compute returns a ScanCache for a scan id, and
 * nothing in its signature stores the result, so persisting it takes a separate Upsert.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IScanCacheProvider
    {
        Task<ScanCache> GetByScanId(string scanId, CancellationToken cancellationToken = default);
        Task<bool> Upsert(ScanCache scanCache, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByScanIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        Task<ScanCache> Compute(string scanId, CancellationToken cancellationToken = default);
    }
}
