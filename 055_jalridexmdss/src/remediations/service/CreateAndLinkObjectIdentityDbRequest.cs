/*
 * Carries an object identity's id and hash, the create-and-link data, and a temporary identity
 * response; every member is nullable and settable.
 */
namespace jalridex.mdss.remediations.service;

[Serializable]
public sealed class CreateAndLinkObjectIdentityDbRequest
{
    public string? ObjectIdentityId{ get; set; }
    public string? ObjectIdentityHash { get; set; }
    
    public CreateAndLinkObjectIdentityData? CreateAndLinkObjectIdentityData { get; set; }
    
    public ObjectIdentityDbEventRpcResponse? TempObjectIdentity{ get; set; }
}
