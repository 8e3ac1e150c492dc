/*
 * Declares item lookups through a Box client: one item by ID, the folder configured for storage by
 * path, a file search, and a folder's contents.
 */
using System.Collections.Generic;
using Box.V2.Models;
using jalridex.mdcs.models;

namespace jalridex.mdcs.box;

public interface IBoxItemsRequests
{
    Task<BoxItem> GetBoxItemById(IBoxClient boxClient, string itemId, CancellationToken cancellation = default);

    Task<BoxItem> GetBoxStorageConfiguredFolder(IBoxClient userClient, string boxFolderPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Folder contents arrive as an async stream of lists, and the limit defaults to
    /// BoxConstants.DefaultRequestLimit.
    /// </summary>
    IAsyncEnumerable<IList<BoxItem>> GetFolderItems(IBoxClient boxClient, string folderId, IEnumerable<string>? fields = null,
        int limit = BoxConstants.DefaultRequestLimit, CancellationToken cancellation = default);
    
    Task<BoxItem?> SearchForFile(string? filePath, BoxStorage? boxStorage, IBoxClient userClient, CancellationToken cancellationToken = default);
}
