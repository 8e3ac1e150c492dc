/*
 * Rebuilds a user's claim list after single sign-on. It drops earlier role and tenant claims, adds
 * a fresh TenantId claim, and asks a provider-specific claim provider for the identity provider's
 * role claims. It then replaces those claims with SsoAdministrator and/or SsoReadOnlyAdministrator
 * roles when they match the configured role names.
 */
using System.Security.Claims;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

internal sealed class DefaultRoleClaimMapper : IDefaultRoleClaimMapper
{
    public IEnumerable<Claim> Map(IEnumerable<Claim> originalClaims, SingleSignOnProvider? ssoProvider, string adminRoleName, string readOnlyRoleName, string? tenantId)
    {
        // Map user roles.
        List<Claim> claims = originalClaims.ToList();
        // Dropping earlier "mdss_role" and TenantId claims means a second mapping of the same
        // claims adds no duplicate roles or tenants.
        claims.RemoveAll(cl => cl.ValueType == "mdss_role" || cl.Type == "TenantId");

        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            // Role claims are mapped later, so any available tenant information needs to be on its own.
            claims.Add(new Claim("TenantId", tenantId));
        }

        var claimProviderFactory = new ClaimProviderFactory();
        var claimProvider = claimProviderFactory.CreateSsoClaimProvider(ssoProvider);
        var idpRoleClaims = claimProvider.GetIdpRoleClaims(claims).ToList();

        // The default is an exact ordinal match. For ADFS and PingFederate, admin name
        // "adminGroup" becomes a search for "CN=adminGroup," inside
        // "CN=adminGroup,OU=group,DC=localdomain". The trailing comma stops "adminGroup2" from
        // matching.
        Func<string, string, bool> predicate = string.Equals;
        var prefix = string.Empty;
        // LDAP roles are of the form "CN=adminGroup,OU=group,DC=localdomain" and need to be compared with a "contains" approach
        if (ssoProvider is SingleSignOnProvider.Adfs or SingleSignOnProvider.PingFederate)
        {
            predicate = (first, second) => first.Contains(second + ",", StringComparison.Ordinal);
            prefix = "CN=";
        }
        Claim? mdssAdminRole = idpRoleClaims.FirstOrDefault(cl => predicate(cl.Value, prefix + adminRoleName));
        Claim? mdssReadonlyRole = idpRoleClaims.FirstOrDefault(cl => predicate(cl.Value, prefix + readOnlyRoleName));

        // The raw provider role claims are taken out, so only the mapped roles below remain. Both
        // roles are added when both names match, and each carries the issuer of the claim it
        // matched.
        idpRoleClaims.ForEach(rc => claims.Remove(rc));
        if (mdssAdminRole is not null)
        {
            claims.Add(new Claim(ClaimTypes.Role, UserRole.SsoAdministrator.ToString(), "mdss_role", mdssAdminRole.Issuer));
        }
        if (mdssReadonlyRole is not null)
        {
            claims.Add(new Claim(ClaimTypes.Role, UserRole.SsoReadOnlyAdministrator.ToString(), "mdss_role", mdssReadonlyRole.Issuer));
        }

        return claims;
    }
}
