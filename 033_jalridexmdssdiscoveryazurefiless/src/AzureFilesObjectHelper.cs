/*
 * Turns one listing entry, plus the client it was listed through, into an AzureFilesObject,
 * filling any missing values with defaults.
 */
using Azure.Storage.Files.Shares.Models;
using Azure.Storage.Files.Shares;
using jalridex.mdss.azurefiles;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal static class AzureFilesObjectHelper
    {
        public static AzureFilesObject GetAzureFilesObject(this ShareFileClient fileClient, ShareFileItem fileItem)
        {
            var fileName = fileItem.Name;
            // The directory part comes from the client's path, not from the listed item.
            var directoryName = fileClient.Path;
            var fileHash = fileItem.Properties.ETag.ToString() ?? string.Empty;
            // A missing size becomes 0, and a missing creation or modification time becomes
            // DateTimeHelper.MinValueUtc, so no null reaches the constructor.
            var fileSize = fileItem.FileSize.GetValueOrDefault(0);
            var creationUtcTime = fileItem.Properties.CreatedOn?.UtcDateTime ?? DateTimeHelper.MinValueUtc;
            var lastModifiedUtcTime = fileItem.Properties.LastModified?.UtcDateTime ?? DateTimeHelper.MinValueUtc;

            var azureFilesObject = new AzureFilesObject(fileName, directoryName, fileHash, fileSize, creationUtcTime, lastModifiedUtcTime);

            return azureFilesObject;
        }
    }
}
