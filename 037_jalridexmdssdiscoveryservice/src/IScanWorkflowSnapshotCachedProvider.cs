/*
 * Extends cached snapshot reads with a lookup that returns every snapshot for a scan id.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

public interface IScanWorkflowSnapshotCachedProvider : IReadCachedProvider<ScanWorkflowSnapshotDto>
{
    Task<IEnumerable<ScanWorkflowSnapshotDto>> GetByScanId(string scanId, CancellationToken cancellationToken);
}
