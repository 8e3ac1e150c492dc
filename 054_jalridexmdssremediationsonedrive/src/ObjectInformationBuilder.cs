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
            var storage = ((OneDriveStorageMessage)storageMessage).WithAccount(accountMessage);
            var metadata = JsonParser<OneDriveObjectStorageMetadata>.Deserialize(objectStorageMetadata)
                           ?? throw new ObjectDownloadException("Failed to download object due to a deserialization issue.");
            var driveItem = await driveItemsRequestsFactory
                .GetFileByDriveAndItemId(metadata.DriveId, metadata.DriveItemId, storage.OneDriveStorageCredentials.ToOneDriveCredentials())
                .Execute(cancellationToken).ConfigureAwait(false)
                ?? throw new ObjectDownloadException($"Drive item {metadata.DriveItemId} was not found");
            return presignedUrlService.GeneratePreSignedUrl(driveItem, cancellationToken);
        }

        /// <summary>
        /// Uploads to the drive of the storage's user, under the name the location ends with.
        /// </summary>
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream,
            string uploadLocation) =>
            CreateUploadObjectInformation(destinationStorageMessage, uploadStream, new ObjectMessage { Name = Path.GetFileName(uploadLocation) }, uploadLocation,
                new OneDriveUploadInfo(((OneDriveStorageMessage)destinationStorageMessage).UserId, "microsoft.graph.user", null, null), accountMessage);

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, Stream uploadStream, ObjectMessage objectMessage,
            string uploadLocation, OneDriveUploadInfo uploadInfo, AccountMessage accountMessage) =>
            new OneDriveObjectUploadInformation((OneDriveStorageMessage)destinationStorageMessage, accountMessage, uploadStream, objectMessage.Name, uploadInfo);
    }
}
