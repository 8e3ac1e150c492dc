namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to update both object identity and its actions in the database.
/// </summary>
public sealed class UpdateObjectIdentityAndActionsDbRequest
{
    /// <summary>
    /// The unique identifier of the object identity.
    /// </summary>
    public string? ObjectIdentityId { get; set; }

    /// <summary>
    /// The hash of the object identity.
    /// </summary>
    public string ObjectIdentityHash { get; set; } = null!;

    /// <summary>
    /// The data required to create and link the object identity.
    /// </summary>
    public CreateAndLinkObjectIdentityData CreateAndLinkObjectIdentityData { get; set; } = null!;

    /// <summary>
    /// The details of the remediation to be applied.
    /// </summary>
    public RemediationDetails RemediationDetails { get; set; } = null!;

    /// <summary>
    /// The unique identifier of the scan associated with the object identity.
    /// </summary>
    public string ScanId { get; set; } = null!;
}
