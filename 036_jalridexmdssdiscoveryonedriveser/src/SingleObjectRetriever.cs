/*
 * Fetches one drive item by drive id and item id. It returns the item only when it is a file whose
 * size ShouldIgnoreEmptyObject does not flag, with a missing size counted as 0. Folders and
 * missing items give null.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Microsoft.Graph.Models;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class SingleObjectRetriever(IDriveItemsRequestsFactory driveItemsRequestsFactory) : ISingleObjectRetriever
{
    public async Task<DriveItem?> GetSingleObject(OneDriveStorageMessage storageMessage, string driveItemId, string driveId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The credentials travel as their JSON form, or as an empty string when serialization
            // yields null.
            var driveItem = await driveItemsRequestsFactory.GetFileByDriveAndItemId(driveId, driveItemId,
                    JsonParser<OneDriveStorageCredentialsMessage>.Serialize(storageMessage.OneDriveStorageCredentials) ?? string.Empty)
                .Execute(cancellationToken).ConfigureAwait(false);
            return driveItem?.File is null || DiscoveredObjectHelper.ShouldIgnoreEmptyObject(driveItem.Size.GetValueOrDefault()) ? null : driveItem;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Every failure except cancellation becomes ObjectDiscoveryException naming both ids.
            throw new ObjectDiscoveryException($"Unable to retrieve drive item {driveItemId} of drive {driveId}", e);
        }
    }
}
