/*
 * Implements the generic object operations (download stream, upload, rename, delete and
 * empty-folder cleanup) against SMB shares. Each operation builds a new SMB file client from the
 * storage message and converts object paths with ToSharePath. SmbException is wrapped in the
 * matching operation exception. Downloads whose source is not SMB over gRPC go to a downloader
 * picked by the shared factory instead.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.smb.client;
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// Object operations on an SMB share through the SMB client. SMB sources are read straight from
/// their share; other sources of a move go through the shared downloaders.
/// </summary>
internal sealed class SmbObjectOperationsService(ISmbClientFactory smbClientFactory, IManagedAesFactory managedAesFactory,
    IObjectDownloaderFactory objectDownloaderFactory, IStreamHelper streamHelper) : IObjectOperationsService
{
    /// <summary>
    /// No client is cached; every call and every folder in DeleteEmptyFolders gets a fresh one
    /// built from the storage's settings.
    /// </summary>
    private ISmbFileClient Client(SmbStorageMessage storage) => smbClientFactory.CreateSmbFileClient(storage.ToSmbStorage(managedAesFactory));

    public async Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId, CancellationToken cancellationToken = default)
    {
        if (downloadObjectInformation is GrpcDownloadObjectInformation grpc)
        {
            // The storage message is rebuilt from the JSON source and credentials carried in the
            // gRPC information, using objectName as its name and null for the third argument.
            var storage = new SmbStorageMessage(objectName, storageId, null,
                JsonParser<SmbSourceMessage>.Deserialize(grpc.SourceMessage), JsonParser<SmbCredentialsMessage>.Deserialize(grpc.CredentialsMessage));
            try
            {
                return await Client(storage).GetStream(storage.ToSharePath(grpc.ObjectPath), cancellationToken).ConfigureAwait(false);
            }
            catch (SmbException e)
            {
                // Only SmbException is wrapped; a failure while parsing the JSON above is not
                // inside this try.
                throw new ObjectDownloadException($"Download of {grpc.ObjectPath} failed", e);
            }
        }

        // For any non-gRPC information, the factory picks a downloader by the information's type.
        var contentData = await objectDownloaderFactory.CreateObjectDownloader(downloadObjectInformation).DownloadObject(downloadObjectInformation, cancellationToken).ConfigureAwait(false);
        await using (contentData.ConfigureAwait(false))
        {
            // A non-success status throws, and the content data is still disposed because the
            // throw happens inside the await using block.
            if (contentData.ObjectContentDataStatus != ObjectContentDataStatus.Success)
            {
                throw new ObjectDownloadException($"Download of {objectName} from storage {storageId} failed: {contentData.ObjectContentDataStatus}");
            }
            // The stream is built from the content data before that data is disposed when the
            // block ends.
            return await streamHelper.CreateFromContentData(contentData, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default)
    {
        // The direct cast means any upload information that is not SMB fails with
        // InvalidCastException before any client is created.
        var upload = (SmbObjectUploadInformation)objectUploadInformation;
        try
        {
            var file = await Client(upload.SmbStorage).UploadFile(upload.Path, upload.UploadStream, cancellationToken).ConfigureAwait(false);
            // The uploaded file's hash becomes the result's first field, which Sanitizer later
            // uses as the etag. The fourth value is always null here.
            return new UploadObjectResult(file.Hash, file.Path, file.LastModifiedDate, null);
        }
        catch (SmbException e)
        {
            throw new ObjectUploadException($"Upload of {upload.Path} failed", e);
        }
    }

    public async Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName, CancellationToken cancellationToken = default)
    {
        try
        {
            // The SMB message is built inside try, but only SmbException is wrapped, so errors
            // from building it surface unchanged.
            var smbStorage = SmbStorageMessage.From(storage, accountMessage);
            // The old path is converted to a share path, while the new name is passed as given.
            var file = await Client(smbStorage).RenameFile(smbStorage.ToSharePath(objectMessage.Path), newObjectName, cancellationToken).ConfigureAwait(false);
            return new RenameObjectResult(file.Hash, file.Path, file.LastModifiedDate);
        }
        catch (SmbException e)
        {
            throw new ObjectRenameException($"Rename of {objectMessage.Path} to {newObjectName} failed", e);
        }
    }

    public async Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default)
    {
        try
        {
            var smbStorage = SmbStorageMessage.From(storage, accountMessage);
            await Client(smbStorage).DeleteFile(smbStorage.ToSharePath(objectMessage.Path), cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e)
        {
            throw new ObjectDeleteException($"Delete of {objectMessage.Path} failed", e);
        }
    }

    /// <summary>
    /// Deletes the listed folders (relative to the share path's folder, as 038 discovers them) that hold nothing, and answers with those.
    /// </summary>
    public async Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default)
    {
        // None of this method is in a try block, so a client exception stops the loop and the
        // folders already deleted are not returned.
        var smbStorage = SmbStorageMessage.From(folderDeleteInformation.Storage, folderDeleteInformation.Account);
        var deleted = new List<string>();
        foreach (var folder in folderDeleteInformation.FolderPaths)
        {
            // Only folders the client reports as deleted are added. Folders that still hold
            // content are skipped silently.
            if (await Client(smbStorage).DeleteEmptyFolder(smbStorage.ToSharePath(folder), cancellationToken).ConfigureAwait(false))
                deleted.Add(folder);
        }
        return deleted;
    }
}
