namespace jalridex.mdss.remediations.box.service
{
    internal static class CopyObjectMetadataHelper
    {
        /// <summary>
        /// Box metadata can only be copied between two Box storages.
        /// </summary>
        public static bool CanCopyMetadata(StorageMessage sourceStorage, StorageMessage destinationStorage) =>
            sourceStorage is BoxStorageMessage && destinationStorage is BoxStorageMessage;
    }

    internal static class UploadObjectHelper
    {
        /// <summary>
        /// The uploaded copy of an object, or null when the upload gave no storage metadata to address it by.
        /// </summary>
        public static ObjectMessage CopyObjectMessage(ObjectMessage original, UploadObjectResult uploadObjectResult) =>
            uploadObjectResult?.ObjectStorageMetadata == null
                ? null
                : new ObjectMessage
                {
                    Id = original.Id,
                    Name = Path.GetFileName(uploadObjectResult.Path),
                    Path = uploadObjectResult.Path,
                    Hash = uploadObjectResult.Etag,
                    LastModified = uploadObjectResult.LastModifiedTime,
                    ScanId = original.ScanId,
                    Size = original.Size,
                    ObjectStorageMetadata = uploadObjectResult.ObjectStorageMetadata
                };
    }
}
