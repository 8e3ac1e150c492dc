/*
 * Turns an authenticated SAML principal into a new principal whose claims start with a fresh
 * SsoSessionId and carry provider-specific role claims. Transform picks the provider from the
 * AuthProvider claim. CreateClaimsPrincipal then reads the admin and read-only role names and the
 * tenant id from their carrier claims, strips those claims, and passes the rest, with the
 * extracted values, to RoleClaimMapper. The returned identity keeps the incoming authentication
 * type and bootstrap context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using MDSS = jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

public static class SamlClaimsTransform
{
    private const string AdminRoleNameClaimType = "MdssAdminRoleName";
    private const string ReadOnlyRoleNameClaimType = "MdssReadonlyRoleName";

    public static ClaimsPrincipal Transform(ClaimsPrincipal incomingPrincipal)
    {
        // The pattern also fails when Identity is null, so a principal with no identity or an
        // unauthenticated one is returned untouched, with no session claim and no role mapping.
        if (incomingPrincipal.Identity is not { IsAuthenticated: true })
        {
            return incomingPrincipal;
        }

        var providerString = incomingPrincipal.Claims.FirstOrDefault(cl => "AuthProvider".Equals(cl.Type, System.StringComparison.Ordinal))?.Value;
        if (providerString is null)
        {
            // With no AuthProvider claim, "0" is parsed, which selects whichever provider member
            // has the numeric value zero.
            providerString = "0";
        }

        // Enum.Parse accepts a member name in any letter case or a numeric string; text it cannot
        // parse throws instead of falling back to a default provider.
        var provider = System.Enum.Parse<MDSS.SingleSignOnProvider>(providerString, ignoreCase: true);

        return CreateClaimsPrincipal(incomingPrincipal, provider);
    }

    private static ClaimsPrincipal CreateClaimsPrincipal(ClaimsPrincipal incomingPrincipal, MDSS.SingleSignOnProvider provider)
    {
        // Add ssosessionsid as first in list.
        var processedClaims = new List<Claim>();
        // A new GUID is generated on every transform, so each sign-in gets its own session id,
        // placed first in the claim list.
        var sessionClaim = new Claim("SsoSessionId", System.Guid.CreateVersion7().ToString());
        processedClaims.Add(sessionClaim);
        processedClaims.AddRange(incomingPrincipal.Claims);

        // These values must be read before the removal steps below, because those steps drop the
        // very claims they come from; missing role-name claims default to "SsoAdministrator" and
        // "SsoReadOnlyAdministrator".
        var (adminRoleName, readOnlyRoleName) = GetRoleNamesFromClaims(processedClaims);
        var tenantId = GetTenantIdFromClaims(processedClaims);

        // Each removal helper copies the list and drops only the first matching claim, so any
        // duplicate MdssAdminRoleName or MdssReadonlyRoleName claims still reach the mapper.
        processedClaims = RemoveRoleNameClaims(processedClaims);
        processedClaims = RemoveTenantIdClaim(processedClaims);

        // MapRoleClaims sends the Jalridex provider to JalridexRoleClaimMapper and every other
        // provider to DefaultRoleClaimMapper.
        var roleClaimMapper = new RoleClaimMapper(new DefaultRoleClaimMapper(), new JalridexRoleClaimMapper());
        var allClaims = roleClaimMapper.MapRoleClaims(processedClaims, provider, adminRoleName, readOnlyRoleName, tenantId);

        // Role checks on the new identity read ClaimsIdentity.DefaultRoleClaimType, the same type
        // the Jalridex mapper adds.
        return new ClaimsPrincipal(new ClaimsIdentity(
            allClaims,
            incomingPrincipal.Identity?.AuthenticationType,
            ClaimTypes.NameIdentifier,
            ClaimsIdentity.DefaultRoleClaimType)
        {
            BootstrapContext = ((ClaimsIdentity)incomingPrincipal.Identity)?.BootstrapContext
        });
    }

    private static (string AdminRoleName, string ReadOnlyRoleName) GetRoleNamesFromClaims(ICollection<Claim> claims)
    {
        var adminRoleName
            = claims.FirstOrDefault(cl => string.Equals(cl?.Type ?? string.Empty, AdminRoleNameClaimType, System.StringComparison.Ordinal))?.Value
            ?? "SsoAdministrator";

        var readonlyRoleName
            = claims.FirstOrDefault(cl => string.Equals(cl?.Type ?? string.Empty, ReadOnlyRoleNameClaimType, System.StringComparison.Ordinal))?.Value
            ?? "SsoReadOnlyAdministrator";

        return (adminRoleName, readonlyRoleName);
    }

    private static List<Claim> RemoveRoleNameClaims(ICollection<Claim> claims)
    {
        var cleanClaims = claims.ToList();
        var adminRoleClaim = cleanClaims.FirstOrDefault(cl => cl is not null && string.Equals(cl.Type, AdminRoleNameClaimType, System.StringComparison.Ordinal));
        if (adminRoleClaim is not null)
        {
            cleanClaims.Remove(adminRoleClaim);
        }

        var readOnlyRoleClaim = cleanClaims.FirstOrDefault(cl => cl is not null && string.Equals(cl.Type, ReadOnlyRoleNameClaimType, System.StringComparison.Ordinal));
        if (readOnlyRoleClaim is not null)
        {
            cleanClaims.Remove(readOnlyRoleClaim);
        }

        return cleanClaims;
    }

    /// <summary>
    /// Get tenant id from customer claims.
    /// </summary>
    /// <param name="claims">Custom claims of Identity user.</param>
    /// <returns>Tenant ID string value or null.</returns>
    private static string GetTenantIdFromClaims(ICollection<Claim> claims)
    {
        // The first TenantId claim wins, and the result is null when there is none; a null claim
        // entry is treated as having an empty type.
        var tenantId = claims.FirstOrDefault(cl => string.Equals(cl?.Type ?? string.Empty, "TenantId", System.StringComparison.Ordinal))?.Value;

        return tenantId;
    }

    /// <summary>
    /// Remove tenant id from custom claim.
    /// </summary>
    /// <param name="claims">Custom claims of Identity user.</param>
    /// <returns>List of claims with tenant id claim removed.</returns>
    private static List<Claim> RemoveTenantIdClaim(ICollection<Claim> claims)
    {
        var cleanClaims = claims.ToList();
        // Only the first TenantId claim is removed; the Jalridex mapper also removes any that
        // remain.
        var tenantIdClaim = cleanClaims.FirstOrDefault(cl => cl is not null && string.Equals(cl.Type, "TenantId", System.StringComparison.Ordinal));
        if (tenantIdClaim is not null)
        {
            cleanClaims.Remove(tenantIdClaim);
        }

        return cleanClaims;
    }
}
