/*
 * Declares the asynchronous object operations remediation relies on: opening a read stream,
 * uploading, renaming, deleting, and removing empty folders. Each takes an optional cancellation
 * token. Rename and delete identify the target by storage, account and object messages, while the
 * others take bundled information objects.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations;

public interface IObjectOperationsService
{
    Task<Stream> GetStream(DownloadObjectInformation downloadObjectInformation, string objectName, string storageId, CancellationToken cancellationToken = default);
    Task<UploadObjectResult> Upload(ObjectUploadInformation objectUploadInformation, CancellationToken cancellationToken = default);
    Task<RenameObjectResult> Rename(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, string newObjectName, CancellationToken cancellationToken = default);
    Task Delete(StorageMessage storage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken cancellationToken = default);
    Task<IEnumerable<string>> DeleteEmptyFolders(FolderDeleteInformation folderDeleteInformation, CancellationToken cancellationToken = default);
}
