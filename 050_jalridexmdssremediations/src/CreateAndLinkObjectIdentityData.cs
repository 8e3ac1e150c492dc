using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data required to create and link an object identity to a remediation operation.
/// </summary>
[Serializable]
public sealed class CreateAndLinkObjectIdentityData
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CreateAndLinkObjectIdentityData"/> class.
    /// </summary>
    /// <param name="storageObjectHash">The hash of the storage object.</param>
    /// <param name="path">The path of the storage object.</param>
    /// <param name="storageId">The identifier of the storage.</param>
    /// <param name="processingType">The type of processing to be performed on the object.</param>
    /// <param name="objectIdentityType">The type of the object identity.</param>
    /// <param name="remediationType">The type of remediation to be performed on the object.</param>
    /// <param name="lastModifiedDate">The last modified date of the storage object.</param>
    public CreateAndLinkObjectIdentityData(
        string storageObjectHash,
        string path,
        string storageId,
        ProcessingType processingType,
        ObjectIdentityType objectIdentityType,
        IdentityActionRemediationType remediationType,
        DateTime lastModifiedDate)
    {
        // Nothing is validated here and every property stays settable afterwards, so callers must
        // supply the hash, path and storage id themselves.
        StorageObjectHash = storageObjectHash;
        Path = path;
        StorageId = storageId;
        ProcessingType = processingType;
        ObjectIdentityType = objectIdentityType;
        RemediationType = remediationType;
        // The last modified date is kept as given, with no conversion to UTC or any other time
        // zone.
        LastModifiedDate = lastModifiedDate;
    }

    /// <summary>
    /// Gets or sets the hash of the storage object.
    /// </summary>
    public string StorageObjectHash { get; set; }

    /// <summary>
    /// Gets or sets the path of the storage object.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the storage.
    /// </summary>
    public string StorageId { get; set; }

    /// <summary>
    /// Gets or sets the type of processing to be performed on the object.
    /// </summary>
    public ProcessingType ProcessingType { get; set; }

    /// <summary>
    /// Gets or sets the type of the object identity.
    /// </summary>
    public ObjectIdentityType ObjectIdentityType { get; set; }

    /// <summary>
    /// Gets or sets the type of remediation to be performed on the object.
    /// </summary>
    public IdentityActionRemediationType RemediationType { get; set; }

    /// <summary>
    /// Gets or sets last modified date of the storage object.
    /// </summary>
    public DateTime LastModifiedDate { get; set; }
}
