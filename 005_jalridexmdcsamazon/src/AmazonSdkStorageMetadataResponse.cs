using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdcs.amazon;

/// <summary>
/// Represents metadata and checksum for an object stored in Amazon S3.
/// </summary>
[Serializable]
public sealed class AmazonSdkObjectStorageMetadata
{
    /// <summary>
    /// Gets the storage protocol type for the object.
    /// </summary>
    public int StorageProtocolType { get; set; } = 3;

    /// <summary>
    /// Gets the parent folder path of the object in Amazon S3.
    /// </summary>
    public string? ParentFolderPath { get; set; }

    /// <summary>
    /// Gets the checksums for the object, including the checksum algorithm, part size, checksum value, and checksum type.
    /// </summary>
    public Checksums? Checksums { get; set; }

    /// <summary>
    /// Gets the metadata associated with the object.
    /// </summary>
    public IList<Metadata>? Metadata { get; set; }

    /// <summary>
    /// Gets the tags associated with the object.
    /// </summary>
    public IList<Tag>? Tags { get; set; }
}

/// <summary>
/// Represents metadata for an object stored in Amazon S3.
/// </summary>
[Serializable]
public sealed class Metadata
{
    /// <summary>
    /// Gets the key of the metadata.
    /// </summary>
    public required string Key { get; set; }

    /// <summary>
    /// Gets the value of the metadata.
    /// </summary>
    public required string Value { get; set; }
}

/// <summary>
/// Represents checksums for an object stored in Amazon S3.
/// </summary>
[Serializable]
public sealed class Checksums
{
    /// <summary>
    /// Gets the checksum algorithm used for the object.
    /// </summary>
    public required ChecksumAlgorithm ChecksumAlgorithm { get; set; }

    /// <summary>
    /// Gets the part size used for the object's storage.
    /// </summary>
    public required long PartSize { get; set; }

    /// <summary>
    /// Gets the checksum value for the object.
    /// </summary>
    public required string Checksum { get; set; }

    /// <summary>
    /// Gets the checksum type used for the object.
    /// </summary>
    public required ChecksumType ChecksumType { get; set; }
}
