/*
 * Declares how an SSO provider's original claims become role claims, using admin and read-only
 * role names and a tenant id.
 */
using System.Security.Claims;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal interface IRoleClaimMapper
{
    IEnumerable<Claim> MapRoleClaims(
        IEnumerable<Claim> originalClaims,
        SingleSignOnProvider ssoProvider,
        string adminRoleName,
        string readOnlyRoleName,
        string tenantId);
}
