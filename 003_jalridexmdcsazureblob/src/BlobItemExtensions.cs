using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents extensions for Blob Item objects.
/// </summary>
public static class BlobItemExtensions
{
    /// <summary>
    /// Converts a BlobItem object to an AzureBlobFile object.
    /// </summary>
    /// <param name="item">The BlobItem object to convert.</param>
    /// <param name="containerName">The name of the container where the blob resides.</param>
    /// <returns>The converted AzureBlobFile object.</returns>
    public static AzureBlobFile ToAzureBlobFile(this BlobItem item, string containerName)
    {
        // The path is built once and reused, because BlobName is derived from it.
        string path = item.GetPath(containerName);

        var azureBlobFile = new AzureBlobFile
        {
            Name = GetBlobShortName(item.Name),
            Path = path,
            ContainerName = containerName,
            Size = item.GetSize(),
            CreatedDate = item.GetCreatedTime(),
            LastModifiedDate = item.GetLastModifiedTime(),
            Hash = item.TrimmedETag(),
            BlobType = item.GetBlobType(),
            BlobName = RemoveContainerFromPath(path, containerName)
        };

        return azureBlobFile;
    }

    /// <summary>
    /// Checks if a blob item is archived.
    /// </summary>
    /// <param name="item">The blob item to check.</param>
    /// <returns>True if the blob item is archived; otherwise, false.</returns>
    public static bool IsArchived(this BlobItem item)
    {
        // Properties may be null here, and a null is treated as not archived.
        return item.Properties?.AccessTier == AccessTier.Archive;
    }

    /// <summary>
    /// Trims the ETag value of a BlobItem by removing unwanted characters.
    /// </summary>
    /// <param name="item">The BlobItem to trim the ETag for.</param>
    /// <returns>The trimmed ETag value without curly brackets, or null if ETag value is null</returns>
    private static string? TrimmedETag(this BlobItem item)
    {
        // ETag = "{d0ca3617-065f-4533-81f2-83fdb339239a}"
        // Hash = d0ca3617-065f-4533-81f2-83fdb339239a
        return item.Properties.ETag?.ToString().Trim('{', '}');
    }

    /// <summary>
    /// Retrieves the blob type of a BlobItem.
    /// </summary>
    /// <param name="item">The BlobItem to retrieve the blob type from.</param>
    /// <returns>The blob type as an instance of the BlobType enumeration.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if the blob type is not recognized.</exception>
    private static models.BlobType GetBlobType(this BlobItem item)
    {
        // A listing can omit the blob type, and an omitted type maps to BlockBlob; any other
        // unknown value throws.
        return item.Properties.BlobType switch
        {
            Azure.Storage.Blobs.Models.BlobType.Block => models.BlobType.Block,
            Azure.Storage.Blobs.Models.BlobType.Page => models.BlobType.Page,
            Azure.Storage.Blobs.Models.BlobType.Append => models.BlobType.Append,
            // by default BlockBlob if BlobType not set
            null => models.BlobType.Block,
            _ => throw new ArgumentOutOfRangeException("BlobType")
        };
    }

    /// <summary>
    /// Retrieves the last modified time of a BlobItem.
    /// </summary>
    /// <param name="item">The BlobItem to retrieve the last modified time from.</param>
    /// <returns>The last modified time as a DateTime object. If the last modified time is null, returns DateTimeHelper.MinValueUtc.</returns>
    private static DateTime GetLastModifiedTime(this BlobItem item)
    {
        // A missing timestamp becomes DateTimeHelper.MinValueUtc instead of null.
        return item.Properties.LastModified != null ? item.Properties.LastModified.Value.UtcDateTime : DateTimeHelper.MinValueUtc;
    }

    /// <summary>
    /// Retrieves the creation time of a BlobItem.
    /// </summary>
    /// <param name="item">The BlobItem to extract the creation time from.</param>
    /// <returns>The creation time of the BlobItem in UTC format. If the creation time is null, returns DateTimeHelper.MinValueUtc.</returns>
    private static DateTime GetCreatedTime(this BlobItem item)
    {
        return item.Properties.CreatedOn != null ? item.Properties.CreatedOn.Value.UtcDateTime : DateTimeHelper.MinValueUtc;
    }

    /// <summary>
    /// Retrieves the size of the blob item.
    /// </summary>
    /// <param name="item">The blob item to retrieve the size from.</param>
    /// <returns>The size of the blob item in bytes.</returns>
    private static long GetSize(this BlobItem item)
    {
        // A missing length is reported as 0 bytes.
        return item.Properties.ContentLength??0;
    }

    /// <summary>
    /// Returns the path of the blob item within the specified container.
    /// </summary>
    /// <param name="item">The blob item.</param>
    /// <param name="containerName">The name of the container that holds the blob item.</param>
    /// <returns>The path of the blob item within the container.</returns>
    private static string GetPath(this BlobItem item, string containerName)
    {
        // For example, container "docs" and blob "a/b.txt" give "docs/a/b.txt".
        return $"{containerName}/{item.Name}";
    }

    /// <summary>
    /// Retrieves the short name of the blob by removing the preceding path.
    /// </summary>
    /// <param name="blobName">The name of the blob.</param>
    /// <returns>The short name of the blob.</returns>
    /// <exception cref="ArgumentNullException">Thrown when the <paramref name="blobName"/> is null.</exception>
    private static string GetBlobShortName(string blobName)
    {
        // Names are expected to be non-null; a null name throws ArgumentNullException here.
        if (blobName == null)
        {
            throw new ArgumentNullException(nameof(blobName));
        }

        ReadOnlySpan<char> blobPath = blobName.AsSpan();

        // forward slash is used as a delimiter in Azure Blob Storage
        int startLastFolderPosition = blobName.LastIndexOf('/') + 1;
        // For example, "a/b.txt" starts at 2 and has length 5, giving "b.txt"; with no slash,
        // LastIndexOf returns -1, so the start is 0 and the whole name is kept.
        int blobShortPathLength = blobPath.Length - startLastFolderPosition;

        ReadOnlySpan<char> blobShortName = blobPath.Slice(startLastFolderPosition, blobShortPathLength);

        return blobShortName.ToString();
    }
    
    private static string? RemoveContainerFromPath(string path, string containerName)
    {
        // Only the leading container prefix is removed, so a blob path that repeats
        // "docs/" keeps the later copies.
        return string.IsNullOrWhiteSpace(containerName) ? path
            : path.StartsWith(containerName + "/", StringComparison.Ordinal) ? path.Substring(containerName.Length + 1) : path;
    }

}
