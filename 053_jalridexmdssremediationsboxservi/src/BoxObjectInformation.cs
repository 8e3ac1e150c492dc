/*
 * Inputs for Box operations. Each carries the credentials or storage plus the Box user id needed
 * to build a client acting as that user, along with the id or name of the object to act on.
 */
using jalridex.mdcs.box;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// The Box user a moved object is uploaded as.
    /// </summary>
    internal sealed class BoxUploadInfo(string ownerId)
    {
        public string OwnerId { get; } = ownerId;
    }

    /// <summary>
    /// Upload splits its target in two: the directory part of UploadLocation is the folder path
    /// created under the owner's root, and ObjectName is the file name given to Box.
    /// </summary>
    internal sealed class BoxObjectUploadInformation(BoxStorageMessage storage, AccountMessage account, Stream uploadStream,
        string objectName, string ownerId, string uploadLocation) : ObjectUploadInformation(storage, account, uploadStream)
    {
        public BoxStorageMessage BoxStorage { get; } = storage;
        public string ObjectName { get; } = objectName;
        public string OwnerId { get; } = ownerId;
        public string UploadLocation { get; } = uploadLocation;
    }

    internal sealed record BoxObjectRenameInformation(BoxCredentialsMessage Credentials, string ObjectId, string UserId,
        string ObjectName, string NewObjectName);

    internal sealed record BoxObjectDeleteInformation(BoxCredentialsMessage Credentials, string ObjectId, string UserId);

    /// <summary>
    /// Source and destination each have their own storage and user, because a separate client is
    /// built for each side.
    /// </summary>
    internal sealed record BoxObjectCopyMetadataInformation(BoxStorageMessage SourceStorage, BoxStorageMessage DestinationStorage,
        string SourceObjectId, string DestinationObjectId, string SourceUserId, string DestinationUserId);
}
