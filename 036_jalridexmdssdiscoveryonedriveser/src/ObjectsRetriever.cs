/*
 * Lists one OneDrive folder through the Graph client page by page and yields each page split into
 * files and sub-folders. The caller pulls pages lazily, so the next request is sent only when it
 * asks for more.
 */
using System.Runtime.CompilerServices;
using jalridex.mdcs.microsoft;
using Microsoft.Graph.Models;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class ObjectsRetriever(IGraphServiceClientFactory graphServiceClientFactory) : IObjectsRetriever
{
    public async IAsyncEnumerable<(IEnumerable<DriveItem> Files, IEnumerable<DriveItem> Folders)> GetFolderItems(OneDriveStorageMessage storageMessage,
        OneDriveDirectoryDetails directoryDetails, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var client = graphServiceClientFactory.Create(storageMessage.OneDriveStorageCredentials);
        // An empty or missing FolderId addresses the drive's top level through Graph's "root"
        // alias.
        var children = client.Drives[directoryDetails.DriveId].Items[string.IsNullOrEmpty(directoryDetails.FolderId) ? "root" : directoryDetails.FolderId].Children;
        string? nextLink = null;
        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            var page = nextLink is null
                ? await children.GetAsync(cancellationToken: cancellationToken).ConfigureAwait(false)
                : await children.WithUrl(nextLink).GetAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
            var items = page?.Value ?? [];
            // Files whose size ShouldIgnoreEmptyObject flags are dropped, and a missing size
            // counts as 0. Items that are neither file nor folder land in neither list.
            yield return (items.Where(i => i.File is not null && !DiscoveredObjectHelper.ShouldIgnoreEmptyObject(i.Size.GetValueOrDefault())).ToList(),
                items.Where(i => i.Folder is not null).ToList());
            nextLink = page?.OdataNextLink;
        } while (nextLink is not null);
    }
}
