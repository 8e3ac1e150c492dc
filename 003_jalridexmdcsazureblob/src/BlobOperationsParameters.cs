using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents the parameters for Azure Blob operations.
/// </summary>
public class BlobOperationsParameters
{
    /// <summary>
    /// Gets or sets the Azure Blob credentials.
    /// </summary>
    public AzureBlobCredentials AzureBlobCredentials { get; init; }

    /// <summary>
    /// Gets or sets the name of the container.
    /// </summary>
    public string? ContainerName { get; init; }

    /// <summary>
    /// Gets or sets the name of the blob.
    /// </summary>
    public string? BlobName { get; init; }
}
