/*
 * Request for updating an object identity's actions, keyed by a nullable id and hash and carrying
 * remediation details.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

[Serializable]
public sealed class UpdateObjectIdentityActionsDbRequest
{
    public string? ObjectIdentityId{ get; set; }
    public string? ObjectIdentityHash { get; set; }
    public RemediationDetails? RemediationDetails { get; set; }
}
