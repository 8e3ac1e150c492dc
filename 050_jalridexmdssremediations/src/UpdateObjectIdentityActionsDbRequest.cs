using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to update object identity actions in the database.
/// </summary>
[Serializable]
public sealed class UpdateObjectIdentityActionsDbRequest
{
    /// <summary>
    /// Gets or sets the unique identifier of the object identity.
    /// </summary>
    public string ObjectIdentityId { get; set; } = null!;

    public UpdateObjectIdentityActionsDbRequest() { }

    public UpdateObjectIdentityActionsDbRequest(string objectIdentityId, RemediationDetails remediationDetails)
    {
        ObjectIdentityId = objectIdentityId;
        RemediationDetails = remediationDetails;
    }
        
    /// <summary>
    /// Gets or sets the hash of the object identity.
    /// </summary>

    public string ObjectIdentityHash { get; set; } = null!;

    /// <summary>
    /// Gets or sets the details of the remediation to be applied.
    /// </summary>
    public RemediationDetails RemediationDetails { get; set; } = null!;
}
