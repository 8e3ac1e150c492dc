/*
 * Lists users as owners that may be null, and processes one user's files for a scan through the
 * batch handler.
 */
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service;

public interface IOneDriveUserExplorer
{
    Task<IEnumerable<OneDriveOwner?>> RetrieveUsers(CancellationToken cancellationToken = default);
    Task ProcessUserFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default);
}
