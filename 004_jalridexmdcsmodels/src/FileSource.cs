/*
 * Records where a stored file lives in each supported storage kind, with one abstract base and a
 * subclass for each kind. The BsonKnownTypes list lets the MongoDB driver rebuild the right
 * subclass from a stored document. UpdateFileSource copies location fields from another instance
 * of the same subclass onto this one.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    [BsonKnownTypes(typeof(AmazonS3FileSource),
                    typeof(OneDriveFileSource),
                    typeof(BoxFileSource),
                    typeof(SmbFileSource),
                    typeof(AzureBlobFileSource))]
    public abstract class FileSource
    {
        /// <summary>
        /// Overrides that copy fields cast the argument to their own type. Passing a different
        /// subclass throws InvalidCastException. A null argument gets past the cast and then throws
        /// on the first property read.
        /// </summary>
        public abstract void UpdateFileSource(FileSource fileSource);
    }

    public sealed class AmazonS3FileSource : FileSource
    {
        public string ParentFolderPath { get; set; }

        public override void UpdateFileSource(FileSource fileSource)
        {
            ParentFolderPath = ((AmazonS3FileSource) fileSource).ParentFolderPath;
        }
    }

    public sealed class AzureBlobFileSource : FileSource
    {
        public string Container { get; set; }
        public BlobType BlobType { get; set; }

        public override void UpdateFileSource(FileSource fileSource)
        {
            Container = ((AzureBlobFileSource) fileSource).Container;
                BlobType = ((AzureBlobFileSource) fileSource).BlobType;
        }
    }

    public sealed class BoxFileSource : FileSource
    {
        public string FileId { get; set; }
        public string ParentId { get; set; }

        public override void UpdateFileSource(FileSource fileSource)
        {
            var boxFileSource = (BoxFileSource) fileSource;
            FileId = boxFileSource.FileId;
            ParentId = boxFileSource.ParentId;
        }
    }

    public sealed class OneDriveFileSource : FileSource
    {
        public DriveOwnerType OwnerType { get; set; }
        public string DriveId { get; set; }
        public string DriveItemId { get; set; }
        public string ParentFolderId { get; set; }

        /// <summary>
        /// All four OneDrive location fields are copied, including OwnerType, so the owner kind
        /// moves along with the drive and item ids.
        /// </summary>
        public override void UpdateFileSource(FileSource fileSource)
        {
            var oneDriveFileSource = (OneDriveFileSource) fileSource;
            DriveId = oneDriveFileSource.DriveId;
            DriveItemId = oneDriveFileSource.DriveItemId;
            OwnerType = oneDriveFileSource.OwnerType;
            ParentFolderId = oneDriveFileSource.ParentFolderId;
        }

        public string GetLogInfo()
        {
            // Joins the four location fields into one line for log messages. A null field shows as
            // empty text, as in "DriveItemId: , OwnerType: ...".
            return $"DriveItemId: {DriveItemId}, " +
                   $"OwnerType: {OwnerType}, " +
                   $"DriveId: {DriveId}, " +
                   $"ParentFolderId: {ParentFolderId}";
        }
    }

    public sealed class SmbFileSource : FileSource
    {
        /// <summary>
        /// Copies nothing and never reads or casts the argument, so an SMB source is left
        /// unchanged.
        /// </summary>
        public override void UpdateFileSource(FileSource fileSource)
        {
        }
    }
}
