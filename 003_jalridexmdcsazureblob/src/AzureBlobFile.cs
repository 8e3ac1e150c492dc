using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Represents an Azure Blob file.
/// </summary>
[DataContract]
public sealed class AzureBlobFile
{
    /// <summary>
    /// Gets or initializes the name of the blob.
    /// </summary>
    [DataMember]
    public string? Name { get; init; }

    /// <summary>
    /// Gets or initializes the path of the Azure blob file.
    /// </summary>
    [DataMember]
    public string? Path { get; init; }

    /// <summary>
    /// Gets or initializes the name of the container where the blob is stored.
    /// </summary>
    [DataMember]
    public string ContainerName { get; init; }

    /// <summary>
    /// Represents the hash of the Azure Blob.
    /// </summary>
    [DataMember]
    public string? Hash { get; init; }

    /// <summary>
    /// The size of the Azure Blob File.
    /// </summary>
    [DataMember]
    public long Size { get; init; }

    /// <summary>
    /// Gets or initializes the type of the blob.
    /// </summary>
    [DataMember]
    public BlobType BlobType { get; init; }

    /// <summary>
    /// Gets or initializes the last modified date of the Azure blob file.
    /// </summary>
    [DataMember]
    public DateTime LastModifiedDate { get; init; }

    /// <summary>
    /// Gets or initializes the created date of the AzureBlobFile.
    /// </summary>
    [DataMember]
    public DateTime CreatedDate { get; init; }

    /// <summary>
    /// Gets or initializes the name of the Azure Blob.
    /// </summary>
    [DataMember]
    public string? BlobName { get; init; }
}
