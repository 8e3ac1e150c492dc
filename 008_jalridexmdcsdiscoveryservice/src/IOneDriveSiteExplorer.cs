/*
 * Lists sites as owners that may be null, and processes one site's files for a scan through the
 * batch handler.
 */
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service;

public interface IOneDriveSiteExplorer
{
    Task<IEnumerable<OneDriveOwner?>> RetrieveSites(CancellationToken cancellationToken = default);
    Task ProcessSiteFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default);
}
