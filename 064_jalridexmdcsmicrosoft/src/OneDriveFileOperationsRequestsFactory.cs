/*
 * Builds Graph requests that download, upload, create folders, delete and rename items in a
 * OneDrive drive. Each one wraps a named lambda in the base Request helper, and failures are
 * wrapped as StorageDriveItemsRequestException. An empty or null parent folder id means the drive
 * root.
 */
using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class OneDriveFileOperationsRequestsFactory : GraphRequestsFactoryBase, IOneDriveFileOperationsRequestsFactory
{
    public OneDriveFileOperationsRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    /// <summary>
    /// A null stream from Graph throws InvalidOperationException instead of returning null to the
    /// caller.
    /// </summary>
    public IGraphApiRequest<Stream> DownloadFile(string driveId, string driveItemId, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"DownloadFile ({driveId}, {driveItemId})", async (graphClient, token) =>
            await graphClient.Drives[driveId].Items[driveItemId].Content.GetAsync(cancellationToken: token).ConfigureAwait(false) ??
            throw new InvalidOperationException($"Drive item {driveItemId} has no content"), Wrap);

    /// <summary>
    /// A retry sends the stream again from its start, so the stream must be seekable for retries
    /// to carry the whole content.
    /// </summary>
    public IGraphApiRequest<DriveItem?> UploadFile(string driveId, string? parentFolderId, string fileName, Stream content, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"UploadFile ({driveId}, {parentFolderId}, {fileName})", (graphClient, token) =>
        {
            // Runs inside the lambda, so every attempt rewinds first. A non-seekable stream that
            // an earlier attempt partly read is sent only from its current position.
            if (content.CanSeek) content.Position = 0;
            var parent = string.IsNullOrEmpty(parentFolderId) ? "root" : parentFolderId;
            // Addresses the upload by name under the parent, using the
            // 'items/{parent}:/{name}:/content' form. The name is escaped, so a space or '#' can't
            // break the URL.
            return graphClient.Drives[driveId].Items[parent].Content
                .WithUrl($"{graphClient.RequestAdapter.BaseUrl}/drives/{driveId}/items/{parent}:/{Uri.EscapeDataString(fileName)}:/content")
                .PutAsync(content, cancellationToken: token);
        }, Wrap);

    /// <summary>
    /// With conflictBehavior set to 'fail', Graph rejects a folder whose name already exists under
    /// the parent, instead of renaming or replacing it.
    /// </summary>
    public IGraphApiRequest<DriveItem?> CreateFolder(string driveId, string? parentFolderId, string folderName, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"CreateFolder ({driveId}, {parentFolderId}, {folderName})", (graphClient, token) =>
            graphClient.Drives[driveId].Items[string.IsNullOrEmpty(parentFolderId) ? "root" : parentFolderId].Children.PostAsync(new DriveItem
            {
                Name = folderName, Folder = new Folder(), AdditionalData = new Dictionary<string, object> { ["@microsoft.graph.conflictBehavior"] = "fail" }
            }, cancellationToken: token), Wrap);

    public IGraphApiRequest<bool> DeleteFile(string driveId, string driveItemId, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"DeleteFile ({driveId}, {driveItemId})", async (graphClient, token) =>
        {
            await graphClient.Drives[driveId].Items[driveItemId].DeleteAsync(cancellationToken: token).ConfigureAwait(false);
            // Returns true once DeleteAsync completes; a failure surfaces as an exception, so
            // false is never returned.
            return true;
        }, Wrap);

    /// <summary>
    /// The patch carries only the new name, so the item's other properties are left as they are.
    /// </summary>
    public IGraphApiRequest<DriveItem?> RenameFile(string driveId, string driveItemId, string newFileName, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"RenameFile ({driveId}, {driveItemId}, {newFileName})", (graphClient, token) =>
            graphClient.Drives[driveId].Items[driveItemId].PatchAsync(new DriveItem { Name = newFileName }, cancellationToken: token), Wrap);

    private static MicrosoftGraphStorageException Wrap(string message, Exception exception) => new StorageDriveItemsRequestException(message, exception);
}
