using System;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Class representing the handler used to retrieve object information according to its specific properties.
    /// </summary>
    internal sealed class ObjectEntryHandler : IObjectEntryHandler
    {
        /// <summary>
        /// Method used to create specific ObjectInformation according to object properties from Azure Files Metadata.
        /// </summary>
        /// <param name="azureFilesObject">A <see cref="AzureFilesObject"/> instance.</param>
        /// <param name="scanId">A <see cref="String"/> instance containing the scan ID.</param> 
        /// <returns>A <see cref="ObjectInformation"/> instance.</returns>
        public ObjectInformation CreateObjectInformation(AzureFilesObject azureFilesObject, string scanId, string? objectId = null)
        {
            // Storage metadata is always an empty AzureFilesObjectStorageMetadata serialized to
            // JSON, and falls back to an empty string if serialization returns null.
            return new ObjectInformation(scanId, azureFilesObject.Name, azureFilesObject.Path,
                azureFilesObject.ETag, azureFilesObject.Size,
                JsonParser<AzureFilesObjectStorageMetadata>.Serialize(new AzureFilesObjectStorageMetadata()) ?? string.Empty,
                azureFilesObject.CreatedOn, azureFilesObject.LastModified, objectId);
        }
    }
}
