/*
 * Reads a listed blob's properties for logging, filtering and path building, with a fallback for
 * each missing property: size 0, an empty hash, and the helper's minimum UTC date.
 */
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal static class BlobItemExtensions
    {
        internal static TemplateLog GetLogInfo(this BlobItem blobObject)
        {
            // The four values fill the template placeholders by position, so their order must
            // match the template.
            return new TemplateLog("(objectPath: {objectPath}; objectSize: {objectSize}; objectHash: {objectHash}; objectLastModified: {objectLastModified})",
                new object[]
                {
                    blobObject.Name,
                    blobObject.GetSize(),
                    blobObject.TrimmedETag(),
                    blobObject.GetLastModifiedTime()
                });
        }

        /// <summary>
        /// A missing Properties or ContentLength reports 0, which looks the same as an empty blob.
        /// </summary>
        internal static long GetSize(this BlobItem blobItem) => blobItem.Properties?.ContentLength ?? 0;

        /// <summary>
        /// Braces and double quotes are trimmed from both ends of the ETag text, so the logged hash
        /// has no wrapping quotes.
        /// </summary>
        internal static string TrimmedETag(this BlobItem blobItem) => blobItem.Properties?.ETag?.ToString().Trim('{', '}', '"') ?? string.Empty;

        internal static DateTime GetLastModifiedTime(this BlobItem blobItem) =>
            blobItem.Properties?.LastModified?.UtcDateTime ?? DateTimeHelper.MinValueUtc;

        internal static DateTime GetCreatedTime(this BlobItem blobItem) =>
            blobItem.Properties?.CreatedOn?.UtcDateTime ?? DateTimeHelper.MinValueUtc;

        internal static string GetPath(this BlobItem blobItem, string containerName) => $"{containerName}/{blobItem.Name}";

        /// <summary>
        /// LastIndexOf returns -1 when there is no slash, so the slice starts at 0; "a/b/c.txt"
        /// gives "c.txt", and "c.txt" stays whole.
        /// </summary>
        internal static string GetBlobShortName(this BlobItem blobItem) => blobItem.Name[(blobItem.Name.LastIndexOf('/') + 1)..];

        /// <summary>
        /// True for a blob that can be discovered: not archived (it cannot be read) and not a folder marker.
        /// </summary>
        internal static bool IsFiltered(this BlobItem blobItem) => !blobItem.IsArchived() && !blobItem.Name.EndsWith('/');
    }
}
