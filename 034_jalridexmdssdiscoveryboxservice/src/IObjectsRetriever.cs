using Box.V2.Models;
using jalridex.mdcs.box;

namespace jalridex.mdss.discovery.box.service;

internal interface IObjectsRetriever
{
    /// <summary>
    /// The files of one folder, page by page, each page with its subfolders as serialized
    /// <see cref="BoxDirectoryDetails"/> of the user.
    /// </summary>
    IAsyncEnumerable<(IEnumerable<BoxFile> StorageObjects, IEnumerable<string> FolderIds)> GetObjectsRecursive(IBoxClient userClient, string folderId, string userId, CancellationToken cancellationToken = default);
}
