/*
 * Maps a Box file, and the user it was found under, to the common object record. The record holds
 * the name, a path relative to the scanned folder, the SHA-1, size and dates, plus a JSON blob of
 * Box ids that DownloadInformationRetriever later parses back.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;


namespace jalridex.mdss.discovery.box.service;

internal sealed class ObjectEntryHandler : IObjectEntryHandler
{
    public ObjectInformation CreateObjectInformation(BoxFile storageObject, BoxUser user, string scanId, string folderPath, string? objectId = null)
    {
        // The scan id doubles as the record's execution id.
        string executionId = scanId;
        string objectName = storageObject.Name;
        // The path is relative to the storage's folder (as 004's BoxSource shows it), which the remediation
        // worker (053) joins under a storage's folder: "/All Files/docs/a.txt" in folder "docs" gives "a.txt".
        string objectPath = PathHelper.RemoveSubPath(storageObject.GetFullPath(),
            Path.Join("/", storageObject.PathCollection?.Entries.FirstOrDefault()?.Name, folderPath?.Trim('/')));
        string objectHash = storageObject.Sha1;
        long objectSize = storageObject.Size ?? 0;

        BoxObjectStorageMetadata boxObjectStorageMetadata = new(
            user.Id,
            user.Login,
            user.Name,
            user.Login,
            storageObject.GetParentId(),
            storageObject.Id);
        // The user's login fills two constructor slots, and the object id and user id let a later
        // download reopen the file as this user. A null serialization result is stored as an empty
        // string.
        string objectMetadata = JsonParser<BoxObjectStorageMetadata>.Serialize(boxObjectStorageMetadata) ?? string.Empty;

        // Missing dates fall back to DateTimeHelper.MinValueUtc instead of null; present ones are
        // converted to UTC.
        DateTime objectDataCreationDate = storageObject.CreatedAt?.ToUniversalTime() ?? DateTimeHelper.MinValueUtc;
        DateTime objectDataLastModificationDate = storageObject.ModifiedAt?.ToUniversalTime() ?? DateTimeHelper.MinValueUtc;

        return new ObjectInformation(
            executionId,
            objectName,
            objectPath,
            objectHash,
            objectSize,
            objectMetadata,
            objectDataCreationDate,
            objectDataLastModificationDate,
            objectId);
    }
}
