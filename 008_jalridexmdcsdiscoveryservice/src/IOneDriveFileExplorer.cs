/*
 * Discovers the files in one Graph drive of an owner for a scan and reports them through the batch
 * handler.
 */
using jalridex.mdcs.microsoft;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.discovery.service;

public interface IOneDriveFileExplorer
{
    Task DiscoverFilesFromDrive(OneDriveOwner owner, Drive drive, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default);
}
