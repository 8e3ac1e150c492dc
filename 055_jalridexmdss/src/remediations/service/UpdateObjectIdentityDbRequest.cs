/*
 * Pairs an object identity id with the update data to apply; both are nullable.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

[Serializable]
public sealed class UpdateObjectIdentityDbRequest
{
    public string? ObjectIdentityId { get; set; }
    public UpdateObjectIdentity? ObjectIdentity { get; set; }
}
