using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the data required to create and link an object identity to a remediation operation without hash of the object.
/// </summary>
[Serializable]
public sealed class CreateAndLinkObjectIdentityDataIntermediate
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CreateAndLinkObjectIdentityDataIntermediate"/> class.
    /// </summary>
    /// <param name="path">The path of the storage object.</param>
    /// <param name="storageId">The identifier of the storage.</param>
    /// <param name="processingType">The type of processing to be performed on the object.</param>
    /// <param name="objectIdentityType">The type of the object identity.</param>
    /// <param name="remediationType">The type of remediation to be performed on the object.</param>
    public CreateAndLinkObjectIdentityDataIntermediate(
        string path,
        string storageId,
        ProcessingType processingType,
        ObjectIdentityType objectIdentityType,
        IdentityActionRemediationType remediationType)
    {
        // This form carries no hash and no last modified date, so both must come from elsewhere,
        // such as the hash on CreateAndLinkObjectIdentityDbIntermediateRequest, before an identity
        // can be matched by content.
        Path = path;
        StorageId = storageId;
        ProcessingType = processingType;
        ObjectIdentityType = objectIdentityType;
        // Arguments are stored unchecked, and every property can be reassigned after construction.
        RemediationType = remediationType;
    }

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
}
