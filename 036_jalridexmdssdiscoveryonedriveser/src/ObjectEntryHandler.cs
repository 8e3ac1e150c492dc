/*
 * Maps a Graph DriveItem to the service's ObjectInformation record, packing the owner with the
 * drive, item and parent ids into a JSON metadata string.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Microsoft.Graph.Models;

namespace jalridex.mdss.discovery.onedrive.service
{
    internal sealed class ObjectEntryHandler : IObjectEntryHandler
    {
        public ObjectInformation CreateObjectInformation(DriveItem storageObject, ObjectOwnerInformation owner, string scanId, string? objectId = null)
        {
            string? objectMetadata = JsonParser<OneDriveObjectStorageMetadata>.Serialize(
                new OneDriveObjectStorageMetadata(owner, storageObject.ParentReference.DriveId, storageObject.Id!, storageObject.ParentReference.Id!), null);
            // A null serialization result becomes an empty string, so the record never gets null
            // metadata.
            objectMetadata ??= string.Empty;
            // A missing Size becomes 0 and missing dates become DateTimeHelper.MinValueUtc; dates
            // that are present are converted to UTC.
            return new ObjectInformation(scanId, storageObject.Name!, storageObject.GetFullPath(), storageObject.TrimmedETag(), storageObject.Size.GetValueOrDefault(), objectMetadata, storageObject.CreatedDateTime?.UtcDateTime ?? DateTimeHelper.MinValueUtc, storageObject.LastModifiedDateTime?.UtcDateTime ?? DateTimeHelper.MinValueUtc, objectId);
        }
    }
}
