/*
 * Pages through the items of one drive and raises a batch-discovered event for each page, tagging
 * every item with the drive id and its owner. After each page it waits a configured number of
 * seconds before reading the next.
 */
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class OneDriveFileExplorer : IOneDriveFileExplorer
{
    private readonly IDriveItemsRequestsFactory _driveItemsRequestsFactory;

    private readonly StorageCredentials _storageCredentials;

    public OneDriveFileExplorer(IDriveItemsRequestsFactory driveItemsRequestsFactory, StorageCredentials storageCredentials)
    {
        _driveItemsRequestsFactory = driveItemsRequestsFactory ?? throw new ArgumentNullException(nameof(driveItemsRequestsFactory));
        _storageCredentials = storageCredentials ?? throw new ArgumentNullException(nameof(storageCredentials));
    }

    public async Task DiscoverFilesFromDrive(OneDriveOwner owner, Drive drive, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The result is not awaited as a whole; the await foreach below consumes it page by page.
        var paginatedDriveDriveItemsResponse = _driveItemsRequestsFactory.GetFilesFromDrive(drive.Id, _storageCredentials).
                                                Execute(cancellationToken).ConfigureAwait(false);
        await foreach (var driveItemsPagedList in paginatedDriveDriveItemsResponse)
        {
            // ToList fixes the page as a list, so handlers do not get a query that reruns the
            // projection each time it is enumerated.
            var batchOfFiles = driveItemsPagedList.Select(o => ToOneDriveFile(o, drive.Id, owner)).ToList();
            // The handler runs synchronously before the cooldown. With a cooldown setting of 2,
            // the loop waits 2 × 1000 = 2000 ms after every page, including the last one.
            fileDiscoveredHandler.TriggerBatchFilesDiscovered(batchOfFiles, scan, cancellationToken);

            //if we don't wait here at all, the cpu usage goes up to a lot and memory as well and the process won't exit
            await Task.Delay(EnvironmentVariable.DiscoveryCooldownEnv * 1000, cancellationToken).ConfigureAwait(false);
        }
    }

    private static OneDriveFile ToOneDriveFile(DriveItem driveItem, string driveId, OneDriveOwner owner)
    {
        return new OneDriveFile
        {
            DriveItem = driveItem,
            DriveId = driveId,
            Owner = owner
        };
    }
}
