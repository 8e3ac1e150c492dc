using jalridex.mdcs.common;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class PresignedUrlService : IPresignedUrlService
{
    private const string DownloadUrlKey = "@microsoft.graph.downloadUrl";

    /// <summary>
    /// Graph puts the address into a file item's additional data when the item is read; it needs
    /// no token. An item without one (a folder, or one read with a $select) throws.
    /// </summary>
    public RestDownloadObjectInformation GeneratePreSignedUrl(DriveItem driveItem, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (driveItem.AdditionalData?.TryGetValue(DownloadUrlKey, out var url) != true || url?.ToString() is not { Length: > 0 } address)
            throw new InvalidOperationException($"Drive item {driveItem.Id} has no download address");

        return new RestDownloadObjectInformation(new Uri(address), driveItem.Size ?? 0);
    }
}
