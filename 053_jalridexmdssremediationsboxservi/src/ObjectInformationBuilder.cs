using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// Turns stored file metadata and account settings into request objects for the storage
    /// operations; every method expects the storage message to be a BoxStorageMessage.
    /// </summary>
    internal sealed class ObjectInformationBuilder : IObjectInformationBuilder
    {
        private readonly IPresignedUrlService _presignedUrlService;

        public ObjectInformationBuilder(IPresignedUrlService presignedUrlService)
        {
            _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
        }
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectStorageMetadata, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken)
        {
            // A direct cast, so a storage message of any other type throws InvalidCastException
            // instead of returning null.
            var boxStorageMessage = ((BoxStorageMessage)storageMessage).WithAccount(accountMessage);

            var objectMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(objectStorageMetadata);
            // Null JSON or a null result from parsing stops the download before any temporary link
            // is requested.
            if (objectMetadata == null)
            {
                throw new ObjectDownloadException("Failed to download object due to a deserialization issue.");
            }

            // The link is issued for the account credentials and acts for the stored user, so both
            // ids must come from the same metadata record.
            var downloadInformation = await _presignedUrlService
            .GeneratePreSignedUrl(
                boxStorageMessage.BoxStorageCredentials,
                objectMetadata.ObjectId,
                objectMetadata.UserId,
                cancellationToken)
            .ConfigureAwait(false);

            return downloadInformation;
        }

        /// <summary>
        /// Uploads as the storage's configured user, under the name the location ends with.
        /// </summary>
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream, string uploadLocation) =>
            CreateUploadObjectInformation(destinationStorageMessage, uploadStream, new ObjectMessage { Name = Path.GetFileName(uploadLocation) }, uploadLocation,
                new BoxUploadInfo(((BoxStorageMessage)destinationStorageMessage).BoxStorageSource.UserId), accountMessage);

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, Stream uploadStream, ObjectMessage objectMessage, string uploadLocation, BoxUploadInfo boxUploadInfo, AccountMessage accountMessage)
        {
            var boxStorageMessage = (BoxStorageMessage)destinationStorageMessage;

            // Only the leading slashes are trimmed so the location joins the configured folder
            // with a single separator; for example, folder "in" and location "/a/b.txt" should
            // give "in/a/b.txt".
            uploadLocation = PathHelper.PrefixPath(
                boxStorageMessage.BoxStorageSource.FolderPath,
                uploadLocation.TrimStart('/'),
                '/'
            );

            // The uploaded name is always the object message's Name; the upload location only
            // picks the folder.
            var uploadInformation = new BoxObjectUploadInformation(
                boxStorageMessage,
                accountMessage,
                uploadStream,
                objectMessage.Name,
                boxUploadInfo.OwnerId,
                uploadLocation);

            return uploadInformation;
        }

        public BoxObjectRenameInformation CreateRenameObjectInformation(StorageMessage storageMessage, ObjectMessage objectMessage, string newObjectName)
        {
            var boxStorageMessage = (BoxStorageMessage)storageMessage;

            var objectMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(objectMessage.ObjectStorageMetadata);
            if (objectMetadata == null)
            {
                throw new ObjectRenameException($"Failed to rename object with ID {objectMessage.Id} due to a deserialization issue.");
            }

            return new BoxObjectRenameInformation(
                boxStorageMessage.BoxStorageCredentials,
                objectMetadata.ObjectId ?? string.Empty,
                objectMetadata.UserId ?? string.Empty,
                objectMessage.Name,
                newObjectName);
        }

        public BoxObjectDeleteInformation CreateDeleteObjectInformation(StorageMessage storageMessage, ObjectMessage objectMessage)
        {
            var boxStorageMessage = (BoxStorageMessage)storageMessage;

            var objectMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(objectMessage.ObjectStorageMetadata);
            if (objectMetadata == null)
            {
                throw new ObjectDeleteException($"Failed to delete object with ID {objectMessage.Id} due to a deserialization issue.");
            }

            return new BoxObjectDeleteInformation(
                boxStorageMessage.BoxStorageCredentials,
                objectMetadata.ObjectId ?? string.Empty,
                objectMetadata.UserId ?? string.Empty);
        }

        public BoxObjectCopyMetadataInformation CreateCopyMetadataObjectInformation(StorageMessage sourceStorageMessage, StorageMessage destinationStorageMessage, ObjectMessage sourceObjectMessage, ObjectMessage destinationObjectMessage)
        {
            var sourceBoxStorageMessage = (BoxStorageMessage)sourceStorageMessage;
            var destinationBoxStorageMessage = (BoxStorageMessage)destinationStorageMessage;

            // The source is parsed first, so when both records are unreadable only the source
            // error is reported.
            var sourceMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(sourceObjectMessage.ObjectStorageMetadata);
            if (sourceMetadata == null)
            {
                throw new ObjectCopyMetadataException($"Failed to copy object metadata to object with ID {sourceObjectMessage.Id} due to a deserialization issue.");
            }

            var destinationMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(destinationObjectMessage.ObjectStorageMetadata);
            if (destinationMetadata == null)
            {
                throw new ObjectCopyMetadataException($"Failed to copy object metadata from object with ID {destinationObjectMessage.Id} due to a deserialization issue.");
            }

            // Both the account settings and the ids are passed for each side, so source and
            // destination may belong to different accounts or users.
            return new BoxObjectCopyMetadataInformation(
                    sourceBoxStorageMessage,
                    destinationBoxStorageMessage,
                    sourceMetadata.ObjectId ?? string.Empty,
                    destinationMetadata.ObjectId ?? string.Empty,
                    sourceMetadata.UserId ?? string.Empty,
                    destinationMetadata.UserId ?? string.Empty);
        }
    }
}
