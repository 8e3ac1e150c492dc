using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using MDSS = jalridex.mdss.core.infrastructure;
namespace jalridex.mdss.identity.service;
internal sealed class RoleClaimMapper : IRoleClaimMapper
{
    private readonly IDefaultRoleClaimMapper _defaultMapper;
    private readonly IJalridexRoleClaimMapper _jalridexMapper;

    public RoleClaimMapper(IDefaultRoleClaimMapper defaultMapper, IJalridexRoleClaimMapper jalridexMapper)
    {
        _defaultMapper = defaultMapper ?? throw new ArgumentNullException(nameof(defaultMapper));
        _jalridexMapper = jalridexMapper ?? throw new ArgumentNullException(nameof(jalridexMapper));
    }

    /// <summary>
    /// Map the saml role claim.
    /// </summary>
    /// <param name="originalClaims">The claims received from the SSO provider.</param>
    /// <param name="ssoProvider">The provider this claim was sent by.</param>
    /// <param name="adminRoleName">The name of the MDSS admin role being used by the instance.</param>
    /// <param name="readOnlyRoleName">The name of the MDSS read-only role being used by the instance.</param>
    /// <param name="tenantId">Tenant ID from the JALRIDEX request subdomain.</param>
    /// <returns>The mapped claims.</returns>
    public IEnumerable<Claim> MapRoleClaims(IEnumerable<Claim> originalClaims, MDSS.SingleSignOnProvider ssoProvider, string adminRoleName, string readOnlyRoleName, string tenantId)
    {
        // Every provider other than Jalridex goes to the default mapper.
        if (ssoProvider != MDSS.SingleSignOnProvider.Jalridex)
        {
            return _defaultMapper.Map(originalClaims, ssoProvider, adminRoleName, readOnlyRoleName, tenantId);
        }

        return _jalridexMapper.Map(originalClaims, adminRoleName, readOnlyRoleName, tenantId);
    }
}
