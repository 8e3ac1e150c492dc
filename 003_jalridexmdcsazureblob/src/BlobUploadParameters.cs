using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents the parameters for uploading a blob in Azure Blob Storage.
/// </summary>
public sealed class BlobUploadParameters : BlobOperationsParameters
{
    /// <summary>
    /// Gets or initializes the stream of the blob.
    /// </summary>
    public Stream Stream { get; init; }
    
    /// <summary>
    /// Gets or initializes the type of the blob.
    /// </summary>
    public BlobType BlobType { get; init; }
}
