/*
 * Creates Graph requests that look up single drive items or list every file in a drive. Each
 * public method resolves a client function from either a credentials object or serialized
 * credentials. It then hands a named lambda to the base Request helper along with Wrap, which
 * turns failures into StorageDriveItemsRequestException. Lookups pass null to OrIfNotFound as
 * their fallback result. The paged listing is a nested request that calls back into the factory's
 * Request once for each page it fetches.
 */
using System.Runtime.CompilerServices;
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class DriveItemsRequestsFactory : GraphRequestsFactoryBase, IDriveItemsRequestsFactory
{
    public DriveItemsRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    public IGraphApiRequest<DriveItem?> GetFileByDriveAndItemId(string driveId, string driveItemId, StorageCredentials storageCredentials) =>
        GetFileByDriveAndItemId(Client(storageCredentials), driveId, driveItemId);

    public IGraphApiRequest<DriveItem?> GetFileByDriveAndItemId(string driveId, string driveItemId, string serializedCredentials) =>
        GetFileByDriveAndItemId(Client(serializedCredentials), driveId, driveItemId);

    public IGraphApiRequest<DriveItem?> GetFileFromRoot(string driveId, string filePath, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"GetFileFromRoot ({driveId}, {filePath})", async (graphClient, token) =>
        {
            // Splits on both slash kinds, drops empty segments and escapes each segment. So 'a\b
            // c//d.txt' becomes 'a/b%20c/d.txt', and reserved characters in a name can't break the
            // path syntax.
            var path = string.Join('/', filePath.Split('/', '\\').Where(s => s.Length > 0).Select(Uri.EscapeDataString));
            // The URL is overridden to address the item by path relative to the drive root, using
            // the 'root:/path:' form instead of the Items["root"] address.
            var item = await OrIfNotFound(graphClient.Drives[driveId].Items["root"]
                .WithUrl($"{graphClient.RequestAdapter.BaseUrl}/drives/{driveId}/root:/{path}:")
                .GetAsync(cancellationToken: token), null).ConfigureAwait(false);
            // An item that exists at the path but isn't a file returns null, the same result as a
            // missing path.
            return item?.File is null ? null : item;
        }, Wrap);

    public IGraphApiRequest<DriveItem?> GetFolderFromRoot(string driveId, string folderPath, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"GetFolderFromRoot ({driveId}, {folderPath})", async (graphClient, token) =>
        {
            var path = string.Join('/', folderPath.Split('/', '\\').Where(s => s.Length > 0).Select(Uri.EscapeDataString));
            var item = await OrIfNotFound(graphClient.Drives[driveId].Items["root"]
                .WithUrl($"{graphClient.RequestAdapter.BaseUrl}/drives/{driveId}/root:/{path}:")
                .GetAsync(cancellationToken: token), null).ConfigureAwait(false);
            // Mirrors GetFileFromRoot: a file found at the path returns null, because only folders
            // are accepted.
            return item?.Folder is null ? null : item;
        }, Wrap);

    /// <summary>
    /// Passes the client function rather than a client, and nothing is fetched until Execute is
    /// enumerated.
    /// </summary>
    public IGraphApiPagedRequest<DriveItem> GetFilesFromDrive(string driveId, StorageCredentials storageCredentials) =>
        new DriveFilesRequest(this, Client(storageCredentials), driveId);

    private IGraphApiRequest<DriveItem?> GetFileByDriveAndItemId(Func<GraphServiceClient> client, string driveId, string driveItemId) =>
        Request(client, $"GetFileByDriveAndItemId ({driveId}, {driveItemId})", (graphClient, token) =>
            OrIfNotFound(graphClient.Drives[driveId].Items[driveItemId].GetAsync(cancellationToken: token), null), Wrap);

    private static MicrosoftGraphStorageException Wrap(string message, Exception exception) => new StorageDriveItemsRequestException(message, exception);

    /// <summary>
    /// Walks the folders breadth first from the root; each page of a folder's children that holds
    /// files is handed on as one batch, and sub-folders are queued.
    /// </summary>
    private sealed class DriveFilesRequest(DriveItemsRequestsFactory factory, Func<GraphServiceClient> client, string driveId) : IGraphApiPagedRequest<DriveItem>
    {
        /// <summary>
        /// Lazy: each page is fetched only when the consumer asks for the next batch. Pages with no
        /// files yield nothing, so the number of batches can be smaller than the number of pages.
        /// </summary>
        public async IAsyncEnumerable<IEnumerable<DriveItem>> Execute([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var folders = new Queue<string>(["root"]);
            while (folders.TryDequeue(out var folderId))
            {
                string? nextLink = null;
                do
                {
                    // Copies nextLink into a fresh local for this iteration, so the lambda reads
                    // this page's link rather than the variable that is reassigned later.
                    var link = nextLink;
                    var page = await factory.Request(client, $"GetFolderChildren ({driveId}, {folderId})", (c, token) =>
                    {
                        var children = c.Drives[driveId].Items[folderId].Children;
                        // The first page comes from the children endpoint; later pages follow the
                        // OData next link URL as given.
                        return link is null ? children.GetAsync(cancellationToken: token) : children.WithUrl(link).GetAsync(cancellationToken: token);
                    }, Wrap).Execute(cancellationToken).ConfigureAwait(false);

                    var items = page?.Value ?? [];
                    // Folders without an id are skipped, since they could not be addressed when
                    // dequeued.
                    foreach (var folder in items.Where(i => i.Folder is not null && i.Id is not null))
                        folders.Enqueue(folder.Id!);
                    var files = items.Where(i => i.File is not null).ToList();
                    if (files.Count > 0)
                        yield return files;
                    // A null page or a missing next link ends this folder, and the outer loop then
                    // takes the next queued folder.
                    nextLink = page?.OdataNextLink;
                } while (nextLink is not null);
            }
        }
    }
}
