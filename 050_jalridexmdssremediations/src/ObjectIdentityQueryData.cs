using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data required to query an object identity.
/// </summary>
[Serializable]
public sealed class ObjectIdentityQueryData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectIdentityQueryData"/> class.
    /// </summary>
    /// <param name="objectPath">The object key.</param>
    /// <param name="storageObjectHash">The storage object hash.</param>
    /// <param name="storageId">The storage identifier.</param>
    /// <param name="processingType">The processing type.</param>
    /// <param name="lastModifiedTime">The last modified time of the object.</param>
    public ObjectIdentityQueryData(string objectPath, string storageObjectHash, string storageId, ProcessingType processingType, DateTime lastModifiedTime)
    {
        // Values are stored unchecked, so a null hash or path reaches the query as given.
        ObjectPath = objectPath;
        StorageObjectHash = storageObjectHash;
        StorageId = storageId;
        ProcessingType = processingType;
        // The last modified time forms part of the query data together with path, hash and storage
        // id.
        LastModifiedTime = lastModifiedTime;
    }

    /// <summary>
    /// Gets or sets the object path.
    /// </summary>
    public string ObjectPath { get; set; }

    /// <summary>
    /// Gets or sets the storage object hash.
    /// </summary>
    public string StorageObjectHash { get; set; }

    /// <summary>
    /// Gets or sets the storage identifier.
    /// </summary>
    public string StorageId { get; set; }

    /// <summary>
    /// Gets or sets the processing type.
    /// </summary>
    public ProcessingType ProcessingType { get; set; }

    /// <summary>
    /// Gets or sets the last modified time of the object.
    /// </summary>
    public DateTime LastModifiedTime { get; set; }
}
