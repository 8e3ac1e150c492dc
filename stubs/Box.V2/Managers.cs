// Stands in for the Box SDK (Box.V2): the API calls the parts make, served from the local folder store.
using Box.V2.Models;

namespace Box.V2.Managers;

/// <summary>
/// Every fields argument is ignored in this stub, which returns the stored objects whole; the SDK
/// asks Box for only the listed fields.
/// </summary>
public abstract class BoxResourceManager
{
    private protected BoxResourceManager(BoxStore store) => Store = store;

    private protected BoxStore Store { get; }
}

public sealed class BoxUsersManager : BoxResourceManager
{
    internal BoxUsersManager(BoxStore store) : base(store)
    {
    }

    public Task<BoxUser> GetCurrentUserInformationAsync(IEnumerable<string> fields = null) =>
        GetUserInformationAsync(Store.UserId, fields);

    public Task<BoxUser> GetUserInformationAsync(string userId, IEnumerable<string> fields = null) =>
        Task.Run(() => Store.User(userId) ?? throw BoxStore.NotFound("user", userId));

    /// <summary>Managed users whose name or login starts with filterTerm; all pages with autoPaginate.</summary>
    public Task<BoxCollection<BoxUser>> GetEnterpriseUsersAsync(string filterTerm = null, uint offset = 0, uint limit = 100,
        IEnumerable<string> fields = null, string userType = null, string externalAppUserId = null, bool autoPaginate = false) =>
        Task.Run(() => BoxStore.Page(Store.EnterpriseUsers(filterTerm), (int)offset, (int)limit, autoPaginate));
}

public sealed class BoxGroupsManager : BoxResourceManager
{
    internal BoxGroupsManager(BoxStore store) : base(store)
    {
    }

    /// <summary>Groups whose name starts with filterTerm.</summary>
    public Task<BoxCollection<BoxGroup>> GetAllGroupsAsync(int? limit = null, int? offset = null, IEnumerable<string> fields = null,
        bool autoPaginate = false, string filterTerm = null) =>
        Task.Run(() => BoxStore.Page(Store.Groups(filterTerm), offset ?? 0, limit ?? 100, autoPaginate));

    public Task<BoxCollection<BoxGroupMembership>> GetAllGroupMembershipsForGroupAsync(string groupId, int? limit = null,
        int? offset = null, IEnumerable<string> fields = null, bool autoPaginate = false) =>
        Task.Run(() => BoxStore.Page(Store.Memberships(groupId), offset ?? 0, limit ?? 100, autoPaginate));
}

public sealed class BoxFoldersManager : BoxResourceManager
{
    internal BoxFoldersManager(BoxStore store) : base(store)
    {
    }

    public Task<BoxFolder> GetInformationAsync(string id, IEnumerable<string> fields = null) =>
        Task.Run(() => Store.Item<BoxFolder>(id));

    public Task<BoxCollection<BoxItem>> GetFolderItemsAsync(string id, int limit, int offset = 0,
        IEnumerable<string> fields = null, bool autoPaginate = false) =>
        Task.Run(() => BoxStore.Page(Store.Children(id), offset, limit, autoPaginate));

    public Task<BoxFolder> CreateAsync(BoxFolderRequest folderRequest, IEnumerable<string> fields = null) =>
        Task.Run(() => Store.CreateFolder(folderRequest.Name, folderRequest.Parent?.Id ?? BoxStore.RootId));

    /// <summary>Trashes the folder; one that holds items is refused (Box's non-recursive delete).</summary>
    public Task<bool> DeleteAsync(string id) => Task.Run(() => Store.TrashFolder(id));
}

public sealed class BoxFilesManager : BoxResourceManager
{
    internal BoxFilesManager(BoxStore store) : base(store)
    {
    }

    public Task<BoxFile> GetInformationAsync(string id, IEnumerable<string> fields = null) =>
        Task.Run(() => Store.Item<BoxFile>(id));

    /// <summary>
    /// versionId is ignored here, so the current content always comes back; the SDK downloads the
    /// named version.
    /// </summary>
    public Task<Stream> DownloadAsync(string id, string versionId = null, TimeSpan? timeout = null) =>
        Task.Run(() => Store.Download(id));

    /// <summary>Uploads the stream from its start unless told otherwise; a taken name is a conflict.</summary>
    public Task<BoxFile> UploadAsync(BoxFileRequest fileRequest, Stream stream, IEnumerable<string> fields = null,
        TimeSpan? timeout = null, byte[] contentMD5 = null, bool setStreamPositionToZero = true) =>
        Task.Run(() =>
        {
            if (setStreamPositionToZero && stream.CanSeek)
            {
                stream.Position = 0;
            }

            return Store.Upload(fileRequest.Name, fileRequest.Parent?.Id ?? BoxStore.RootId, stream);
        });

    /// <summary>Uploads the stream as the file's new version (from its start unless told otherwise).</summary>
    public Task<BoxFile> UploadNewVersionAsync(string fileName, string fileId, Stream stream, string etag = null,
        IEnumerable<string> fields = null, TimeSpan? timeout = null, byte[] contentMD5 = null, bool setStreamPositionToZero = true,
        Uri uploadUri = null) =>
        Task.Run(() =>
        {
            if (setStreamPositionToZero && stream.CanSeek)
            {
                stream.Position = 0;
            }

            // The etag is ignored here, so a stale one never fails; the SDK sends it as If-Match
            // and Box answers 412 on a mismatch.
            return Store.UploadVersion(fileId, stream);
        });

    /// <summary>Chunked upload for large files; uploads the stream from where it stands.</summary>
    public Task<BoxFile> UploadUsingSessionAsync(Stream stream, string fileName, string folderId, TimeSpan? timeout = null) =>
        Task.Run(() => Store.Upload(fileName, folderId ?? BoxStore.RootId, stream));

    /// <summary>
    /// The etag is ignored here as well, so no update is ever refused for a changed file.
    /// </summary>
    public Task<BoxFile> UpdateInformationAsync(BoxFileRequest fileRequest, string etag = null, IEnumerable<string> fields = null) =>
        Task.Run(() => Store.UpdateFile(fileRequest));

    /// <summary>Moves the file to the trash.</summary>
    public Task<bool> DeleteAsync(string id, string etag = null) => Task.Run(() => Store.Trash(id));

    /// <summary>Removes a trashed file for good.</summary>
    public Task<bool> PurgeTrashedAsync(string id) => Task.Run(() => Store.Purge(id));
}

public sealed class BoxSearchManager : BoxResourceManager
{
    internal BoxSearchManager(BoxStore store) : base(store)
    {
    }

    /// <summary>Items whose name contains the query, optionally of one type ("file", "folder").</summary>
    public Task<BoxCollection<BoxItem>> QueryAsync(string query, string type = null, int limit = 30, int offset = 0) =>
        Task.Run(() => BoxStore.Page(Store.Search(query, type), offset, limit, autoPaginate: false));
}

public sealed class BoxMetadataManager : BoxResourceManager
{
    internal BoxMetadataManager(BoxStore store) : base(store)
    {
    }

    public Task<BoxMetadataTemplateCollection<Dictionary<string, object>>> GetAllFileMetadataTemplatesAsync(string fileId) =>
        Task.Run(() => new BoxMetadataTemplateCollection<Dictionary<string, object>> { Entries = Store.Metadata(fileId) });

    public Task<Dictionary<string, object>> CreateFileMetadataAsync(string fileId, Dictionary<string, object> metadata,
        string scope, string template) =>
        Task.Run(() => Store.AddMetadata(fileId, metadata, scope, template));
}
