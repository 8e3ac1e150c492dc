using System.Runtime.CompilerServices;
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// Lists one Box folder page by page: its files are discovered here, its subfolders are handed
/// back as directory details of the same user so each is discovered by its own request.
/// </summary>
internal sealed class ObjectsRetriever : IObjectsRetriever
{
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    public ObjectsRetriever(IBoxRequestsFactory boxRequestsFactory)
    {
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    public async IAsyncEnumerable<(IEnumerable<BoxFile> StorageObjects, IEnumerable<string> FolderIds)> GetObjectsRecursive(IBoxClient userClient, string folderId, string userId,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var items in _boxRequestsFactory.CreateBoxItemsRequests().GetFolderItems(userClient, folderId, cancellation: cancellationToken).ConfigureAwait(false))
        {
            var folderIds = items.OfType<BoxFolder>()
                .Select(folder => JsonParser<BoxDirectoryDetails>.Serialize(new BoxDirectoryDetails(userId, folder.Id)) ?? string.Empty)
                .ToList();
            yield return (items.OfType<BoxFile>().ToList(), folderIds);
        }
    }
}
