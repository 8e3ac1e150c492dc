/*
 * Runs file discovery over a set of drives that belong to one owner, passing each drive to the
 * injected file explorer with at most ten drives processed at once. The group, site and user
 * explorers derive from it: each fetches its own drives and calls DiscoverFiles with the handler
 * that receives every batch.
 */
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal abstract class OneDriveExplorer
{
    private readonly IOneDriveFileExplorer _oneDriveFileExplorer;

    protected OneDriveExplorer(IOneDriveFileExplorer oneDriveFileExplorer)
    {
        _oneDriveFileExplorer = oneDriveFileExplorer ?? throw new ArgumentNullException(nameof(oneDriveFileExplorer));
    }

    protected async Task DiscoverFiles(IEnumerable<Drive> drives, OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default)
    {
        await drives.WhenAllThrottled(async drive =>
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await _oneDriveFileExplorer.DiscoverFilesFromDrive(owner, drive, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
            }
            catch (StorageDriveItemsRequestException e)
            {
                // Only drive-request failures are rewrapped, so the failing drive's id reaches the
                // caller; other exceptions are not caught here.
                throw new StorageDiscoveryException($"Discovery of drive {drive.Id} failed.", e);
            }
        }, 10, cancellationToken).
        ConfigureAwait(false);
    }
}
