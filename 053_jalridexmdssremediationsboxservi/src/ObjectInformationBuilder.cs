/*
 * Turns storage, account and object messages into the request objects needed to download, upload,
 * rename, delete or copy metadata for a Box file. Most builders parse the object's stored JSON
 * metadata for its object and user ids and throw a typed exception when parsing yields null.
 * Download alone also accepts a plain path, which is resolved by walking the storage user's
 * folders through the client and request factories before a presigned URL is requested. The short
 * upload overload builds the Box storage message and owner, then hands off to the full overload,
 * which adds the storage folder prefix.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class ObjectInformationBuilder : IObjectInformationBuilder
    {
        private readonly IPresignedUrlService _presignedUrlService;
        /// <summary>
        /// Used only by FindByPath, together with the requests factory, to list folder items as the
        /// storage user.
        /// </summary>
        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;

        public ObjectInformationBuilder(IPresignedUrlService presignedUrlService, IBoxClientFactory boxClientFactory, IBoxRequestsFactory boxRequestsFactory)
        {
            _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
            _boxClientFactory = boxClientFactory;
            _boxRequestsFactory = boxRequestsFactory;
        }
        public async Task<DownloadObjectInformation> CreateSdkDownloadObjectInformation(string objectStorageMetadata, StorageMessage storageMessage, AccountMessage accountMessage, CancellationToken cancellationToken)
        {
            var boxStorageMessage = BoxStorageMessage.From(storageMessage, accountMessage);

            // Deep CDR encryption and its revert (050) name the object by its path in the storage's folder instead.
            var objectMetadata = objectStorageMetadata?.TrimStart().StartsWith('{') == false
                ? await FindByPath(boxStorageMessage, objectStorageMetadata, cancellationToken).ConfigureAwait(false)
                : JsonParser<BoxObjectStorageMetadata>.Deserialize(objectStorageMetadata);
            // Text whose trimmed form starts with '{' is parsed as JSON, while "reports/q1.pdf"
            // goes to the path lookup. A null input makes the '== false' test fail, so it reaches
            // the deserializer. Null here therefore covers bad JSON and a path that was not found.
            if (objectMetadata == null)
            {
                throw new ObjectDownloadException("Failed to download object due to a deserialization issue.");
            }

            // Signs a URL for the resolved object id, acting as its user; the result is returned
            // as is.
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
        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, AccountMessage accountMessage, Stream uploadStream, string uploadLocation)
        {
            var storage = BoxStorageMessage.From(destinationStorageMessage, accountMessage);
            // The location's last segment becomes the name, so "in/q1/report.pdf" gives
            // "report.pdf". The location itself is passed unprefixed because the overload below
            // adds the storage folder.
            return CreateUploadObjectInformation(storage, uploadStream, new ObjectMessage { Name = Path.GetFileName(uploadLocation) }, uploadLocation,
                new BoxUploadInfo(storage.BoxStorageSource.UserId), accountMessage);
        }

        /// <summary>
        /// The file at a path under the storage's folder, walked from the storage user's root; null when there is none.
        /// </summary>
        private async Task<BoxObjectStorageMetadata> FindByPath(BoxStorageMessage storage, string objectPath, CancellationToken cancellationToken)
        {
            var userId = storage.BoxStorageSource.UserId;
            var userClient = await _boxClientFactory.CreateUserClient(storage.BoxStorageCredentials, userId, cancellationToken).ConfigureAwait(false);
            // Leading slashes are trimmed and empty segments are dropped, so a prefixed path such
            // as "Shared/a/b.txt" gives three names. An empty result skips the loop and returns
            // the root id as the item, with a null parent.
            var names = PathHelper.PrefixPath(storage.BoxStorageSource.FolderPath, objectPath.TrimStart('/'), '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            // itemId is the item reached so far; the walk starts at the root folder.
            string parentId = null, itemId = BoxConstants.RootFolderId;
            foreach (var name in names)
            {
                (parentId, itemId) = (itemId, null);
                // Each step makes the previous item the parent to search and clears the current
                // id. Every page is still enumerated, but ??= keeps the first exact,
                // case-sensitive name match.
                await foreach (var page in _boxRequestsFactory.CreateBoxItemsRequests().GetFolderItems(userClient, parentId, cancellation: cancellationToken).ConfigureAwait(false))
                    itemId ??= page.FirstOrDefault(i => i.Name == name)?.Id;
                // A missing segment ends the walk at once with null.
                if (itemId == null) return null;
            }
            // parentId is the folder holding the final match, and itemId is the match itself.
            return new BoxObjectStorageMetadata(userId, null, null, null, parentId, itemId);
        }

        public ObjectUploadInformation CreateUploadObjectInformation(StorageMessage destinationStorageMessage, Stream uploadStream, ObjectMessage objectMessage, string uploadLocation, BoxUploadInfo boxUploadInfo, AccountMessage accountMessage)
        {
            // The cast throws InvalidCastException unless a BoxStorageMessage is passed, as the
            // short overload does.
            var boxStorageMessage = (BoxStorageMessage)destinationStorageMessage;

            // A leading slash on the location is dropped so the path stays under the storage
            // folder.
            uploadLocation = PathHelper.PrefixPath(
                boxStorageMessage.BoxStorageSource.FolderPath,
                uploadLocation.TrimStart('/'),
                '/'
            );

            // The name comes from the object message rather than the location, and the owner comes
            // from the upload info.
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

            // Only the JSON form is accepted here; a plain path is not resolved as it is for
            // download.
            var objectMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(objectMessage.ObjectStorageMetadata);
            if (objectMetadata == null)
            {
                throw new ObjectRenameException($"Failed to rename object with ID {objectMessage.Id} due to a deserialization issue.");
            }

            // Missing ids become empty strings instead of null, and the current name is taken from
            // the object message.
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

            // The source metadata is parsed first, so a bad source throws before the destination
            // is read.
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

            // Both storages, both object ids and both user ids are passed on, with missing ids
            // defaulting to empty strings.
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
