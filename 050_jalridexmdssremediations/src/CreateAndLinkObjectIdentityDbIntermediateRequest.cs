using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to create an object identity and an intermediate request to link a remediation to it in the database.
/// </summary>
[Serializable]
public sealed class CreateAndLinkObjectIdentityDbIntermediateRequest
{
    /// <summary>
    /// Gets or sets the unique identifier of the object identity.
    /// </summary>
    public string ObjectIdentityId { get; set; } = null!;

    /// <summary>
    /// Gets or sets the hash of the object identity.
    /// </summary>

    public string ObjectIdentityHash { get; set; } = null!;


    /// <summary>
    /// Gets or sets the data required to create and link an object identity without hash.
    /// </summary>
    public CreateAndLinkObjectIdentityDataIntermediate CreateAndLinkObjectIdentityData { get; set; } = null!;
}
