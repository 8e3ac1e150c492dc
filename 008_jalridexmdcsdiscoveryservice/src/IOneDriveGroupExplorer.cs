/*
 * Looks up groups, optionally by name, and their members, then processes a group's files for a
 * scan through the batch handler. Both lookups may return null owners.
 */
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service;

public interface IOneDriveGroupExplorer
{
    Task<IEnumerable<OneDriveOwner?>> RetrieveGroups(string? groupName, CancellationToken cancellationToken = default);
    Task<IEnumerable<OneDriveOwner?>> RetrieveGroupMembers(OneDriveOwner? group, CancellationToken cancellationToken = default);
    Task ProcessGroupFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default);
}
