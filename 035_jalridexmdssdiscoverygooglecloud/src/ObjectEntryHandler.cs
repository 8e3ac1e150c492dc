/*
 * Maps a Google Cloud storage object to the common object information record. The file name and
 * full path come from the object name, and the directory part is stored as JSON location metadata.
 */
using Google.Apis.Storage.v1.Data;
using Object = Google.Apis.Storage.v1.Data.Object;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using System;
using System.Globalization;
using System.IO;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class ObjectEntryHandler : IObjectEntryHandler
    {
        public ObjectInformation CreateObjectInformation(Object storageObject,
            string scanId, string? objectId = null)
        {
            // The creation time is parsed with the invariant culture and adjusted to UTC; a null
            // or unparsable value falls back to DateTimeHelper.MinValueUtc instead of failing.
            var isValidLastUpdatedTime = DateTime.TryParse(storageObject.TimeCreatedRaw, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var updatedTime);
            var creationTime = isValidLastUpdatedTime ? updatedTime : DateTimeHelper.MinValueUtc;

            // For a name with no slash, such as "c.txt", the directory part is an empty string.
            var blobFileLocationInfo = new GoogleCloudObjectStorageMetadata(Path.GetDirectoryName(storageObject.Name));
            // A missing size becomes 0; if serialization yields null, the metadata becomes an
            // empty string.
            return new(scanId, Path.GetFileName(storageObject.Name), storageObject.Name, storageObject.Md5Hash,
                Convert.ToInt64(storageObject.Size.GetValueOrDefault()),
                JsonParser<GoogleCloudObjectStorageMetadata>.Serialize(blobFileLocationInfo) ?? string.Empty,
                creationTime,
                storageObject.GetLastModifiedTime(), objectId);
        }
    }
}
