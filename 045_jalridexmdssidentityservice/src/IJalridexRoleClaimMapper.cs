using System.Collections.Generic;
using System.Security.Claims;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Normalization step for the role claims emitted by an external identity provider.
/// </summary>
internal interface IJalridexRoleClaimMapper
{
    /// <summary>
    /// Normalizes the claims emitted by an external identity provider.
    /// </summary>
    /// <param name="originalClaims">Claims from the provider-specific JWT validation service.</param>
    /// <param name="adminRoleName">Configured name for the global Admin role.</param>
    /// <param name="readOnlyRoleName">Configured name for the default Read-only role.</param>
    /// <param name="tenantId">Tenant identifier.</param>
    IEnumerable<Claim> Map(IEnumerable<Claim> originalClaims, string adminRoleName, string readOnlyRoleName, string? tenantId);
}
