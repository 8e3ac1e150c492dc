using jalridex.mdss.core.infrastructure;
using System.Collections.Generic;
using System.Security.Claims;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Pipeline step that finalizes identity role claims.
/// </summary>
internal interface IDefaultRoleClaimMapper
{
    /// <summary>
    /// Produces the identity role claims for the current authentication context.
    /// </summary>
    /// <param name="originalClaims">Claims from the provider-specific JWT validation service.</param>
    /// <param name="ssoProvider">Current user SSO provider; null for local/API key authentication.</param>
    /// <param name="adminRoleName">Configured name for the global Admin role.</param>
    /// <param name="readOnlyRoleName">Configured name for the default Read-only role.</param>
    /// <param name="tenantId">Tenant identifier.</param>
    IEnumerable<Claim> Map(
        IEnumerable<Claim> originalClaims,
        SingleSignOnProvider? ssoProvider,
        string adminRoleName,
        string readOnlyRoleName,
        string? tenantId);
}
