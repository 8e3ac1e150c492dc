using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Provides extension methods for BlobProperties objects.
/// </summary>
public static class BlobPropertiesExtensions
{
    /// <summary>
    /// Trims the ETag value of a BlobProperties object by removing unwanted characters.
    /// </summary>
    /// <param name="blobProperties">The BlobProperties object to trim the ETag for.</param>
    /// <returns>The trimmed ETag value without curly brackets or double quotes</returns>
    public static string TrimmedETag(this BlobProperties blobProperties)
    {
        // ETag = "\"{d0ca3617-065f-4533-81f2-83fdb339239a}\""
        // Hash = "d0ca3617-065f-4533-81f2-83fdb339239a"
        return blobProperties.ETag.ToString().Trim('{', '}', '"');
    }

    /// <summary>
    /// Retrieves the last modified time of a BlobProperties object.
    /// </summary>
    /// <param name="blobProperties">The BlobProperties object to retrieve the last modified time from.</param>
    /// <returns>The last modified time as a DateTime object in UTC format.</returns>
    public static DateTime GetLastModifiedTime(this BlobProperties blobProperties)
    {
        // Converts the service timestamp to a UTC DateTime.
        return blobProperties.LastModified.UtcDateTime;
    }

    /// <summary>
    /// Returns the blob type of the specified BlobProperties object.
    /// </summary>
    /// <param name="blobProperties">The BlobProperties object.</param>
    /// <returns>The blob type of the BlobProperties object.</returns>
    public static models.BlobType GetBlobType(this BlobProperties blobProperties)
    {
        // Unlike the BlobItem version, this has no null fallback; any value not listed throws.
        return blobProperties.BlobType switch
        {
            Azure.Storage.Blobs.Models.BlobType.Block => models.BlobType.Block,
            Azure.Storage.Blobs.Models.BlobType.Page => models.BlobType.Page,
            Azure.Storage.Blobs.Models.BlobType.Append => models.BlobType.Append,
            _ => throw new ArgumentOutOfRangeException("BlobType")
        };
    }
}
