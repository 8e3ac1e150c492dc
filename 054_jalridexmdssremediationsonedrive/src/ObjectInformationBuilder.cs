/*
 * Turns stored object details into download and upload descriptions for OneDrive through Microsoft
 * Graph. For downloads it resolves a drive item, either from a drive path or from serialized
 * metadata holding drive and item ids, and then asks the presigned URL service for the download
 * information. For uploads it derives the target name and parent folder from the upload location
 * and wraps everything in a OneDrive upload description, which the operations service's Upload
 * later casts back and consumes.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.remediations.onedrive.service
{
    internal sealed class ObjectInformationBuilder(IDriveItemsRequestsFactory driveItemsRequestsFactory, IPresignedUrlService presignedUrlService)
        : IObjectInformationBuilder
    {
        /// <summary>
        /// The drive item's pre-authenticated download address, found from the object's drive and item ids.
        /// </summary>
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectStorageMetadata, StorageMessage storageMessage,
            AccountMessage accountMessage, CancellationToken cancellationToken = default)
        {
            var storage = OneDriveStorageMessage.From(storageMessage, accountMessage);
            // Deep CDR encryption and its revert (050) name the object by its Graph path instead.
            var (driveId, path) = OneDriveStorageMessage.DrivePath(objectStorageMetadata);
            // Metadata is parsed only when the string is not a drive path; otherwise it stays
            // null. A metadata string that deserializes to null throws ObjectDownloadException.
            var metadata = driveId != null ? null : JsonParser<OneDriveObjectStorageMetadata>.Deserialize(objectStorageMetadata)
                           ?? throw new ObjectDownloadException("Failed to download object due to a deserialization issue.");
            // Both branches use credentials from the storage combined with the account. A null
            // drive item throws ObjectDownloadException, naming the item id when metadata exists
            // and the raw string otherwise.
            var driveItem = await (driveId != null
                    ? driveItemsRequestsFactory.GetFileFromRoot(driveId, path, storage.OneDriveStorageCredentials.ToOneDriveCredentials())
                    : driveItemsRequestsFactory.GetFileByDriveAndItemId(metadata.DriveId, metadata.DriveItemId, storage.OneDriveStorageCredentials.ToOneDriveCredentials()))
                .Execute(cancellationToken).ConfigureAwait(false)
                ?? throw new ObjectDownloadException($"Drive item {metadata?.DriveItemId ?? objectStorageMetadata} was not found");
            return presignedUrlService.GeneratePreSignedUrl(driveItem, cancellationToken);
        }

        /// <summary>
        /// Uploads to the drive of the storage's user, under the name the location ends with.
        /// </summary>
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation)
        {
            var storage = OneDriveStorageMessage.From(destinationStorageMessage, accountMessage);
            var (driveId, path) = OneDriveStorageMessage.DrivePath(uploadLocation);
            // With a drive path, the upload targets that drive directly, and the parent folder is
            // the path's directory with backslashes turned into slashes, so "docs/reports/q.txt"
            // gives the name "q.txt" and the folder "docs/reports". Otherwise the upload info
            // carries the storage's user id and the user type string with no drive id, so the
            // drive is looked up at upload time.
            return CreateUploadObjectInformation(storage, uploadStream, new ObjectMessage { Name = Path.GetFileName(uploadLocation) }, uploadLocation, driveId != null
                ? new OneDriveUploadInfo(null, null, driveId, null, Path.GetDirectoryName(path)?.Replace('\\', '/'))
                : new OneDriveUploadInfo(storage.UserId, "microsoft.graph.user", null, null), accountMessage);
        }

        /// <summary>
        /// This overload ignores uploadLocation and takes the name from the object message. A
        /// destination that is not a OneDriveStorageMessage makes the cast throw.
        /// </summary>
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, Stream uploadStream, ObjectMessage objectMessage,
            string uploadLocation, OneDriveUploadInfo uploadInfo, AccountMessage accountMessage) =>
            new OneDriveObjectUploadInformation((OneDriveStorageMessage)destinationStorageMessage, accountMessage, uploadStream, objectMessage.Name, uploadInfo);
    }
}
