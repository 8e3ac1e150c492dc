using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents a request to create an object identity and a request to link an remediation to it in the database.
/// </summary>
[Serializable]
public sealed class CreateAndLinkObjectIdentityDbRequest
{
    /// <summary>
    /// Gets or sets the unique identifier of the object identity.
    /// </summary>
    public string? ObjectIdentityId { get; set; }

    public CreateAndLinkObjectIdentityDbRequest() { }

    /// <summary>
    /// Links a new identity, described by <paramref name="data"/>, to the identity <paramref name="objectIdentityId"/>.
    /// </summary>
    public CreateAndLinkObjectIdentityDbRequest(string? objectIdentityId, CreateAndLinkObjectIdentityData data)
    {
        ObjectIdentityId = objectIdentityId;
        CreateAndLinkObjectIdentityData = data;
    }

    /// <summary>
    /// Gets or sets the hash of the object identity.
    /// </summary>
    public string ObjectIdentityHash { get; set; } = null!;


    /// <summary>
    /// Gets or sets the data required to create and link an object identity.
    /// </summary>
    public CreateAndLinkObjectIdentityData CreateAndLinkObjectIdentityData { get; set; } = null!;

    /// <summary>
    /// Gets or sets the temporary object identity used for creation process.
    /// </summary>
    public ObjectIdentityDbEventRpcResponse? TempObjectIdentity { get; set; }
}
