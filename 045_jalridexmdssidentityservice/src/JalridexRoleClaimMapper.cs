using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using MDSS = jalridex.mdss.core.infrastructure;
using Json = jalridex.mdcs.common;
using CompanyInfo = jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>
/// This class manages JALRIDEX SAML claims
/// </summary>
internal sealed class JalridexRoleClaimMapper : IJalridexRoleClaimMapper
{
    /// <summary>
    /// Shape of the fallback claim's JSON, which lists the deployments under
    /// "mdss_cloud_deployments".
    /// </summary>
    [Serializable]
    private sealed class JalridexAllowedDeploymentsFallback(IEnumerable<string> mdssCloudDeployments)
    {
        [System.Text.Json.Serialization.JsonPropertyName("mdss_cloud_deployments")]
        public IEnumerable<string> MdssCloudDeployments { get; set; } = mdssCloudDeployments;
    }

    /// <summary>
    /// Only these roles can be granted through this provider; SystemAdministrator and
    /// ReadOnlyAdministrator are recognised when parsing but always rejected here.
    /// </summary>
    private static readonly HashSet<string> ValidSsoRoleNames = new HashSet<string>
    {
        "SsoAdministrator",
        "SsoReadOnlyAdministrator",
        "TenantAdministrator"
    };

    /// <summary>
    /// Ordinal lookup, so only exact-case role names get the enum spelling; any other name passes
    /// through unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> AbacRoleToLegacyClaimValue = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["SsoAdministrator"] = MDSS.UserRole.SsoAdministrator.ToString(),
        ["SsoReadOnlyAdministrator"] = MDSS.UserRole.SsoReadOnlyAdministrator.ToString(),
        ["TenantAdministrator"] = MDSS.UserRole.TenantAdministrator.ToString()
    };

    private const string JalridexAllowedDeploymentsClaimType = "custom:MDSSC_deployments";
    private const string JalridexCompanyAdditionalClaimType = "custom:company_additional";

    public IEnumerable<Claim> Map(IEnumerable<Claim> originalClaims, string adminRoleName, string readOnlyRoleName, string tenantId)
    {
        var claims = originalClaims.ToList();

        // Drops any role this mapper issued earlier (marked by the "mdss_role" value type) and any
        // incoming tenant claim, so the caller cannot bring its own role or tenant.
        claims.RemoveAll(cl => cl.ValueType == "mdss_role" || cl.Type == "TenantId");
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            claims.Add(new Claim("TenantId", tenantId));
        }

        var companyInfoService = new ClaimProviderFactory();
        var idpClaimProvider = companyInfoService.CreateSsoClaimProvider(MDSS.SingleSignOnProvider.Jalridex);
        // Only the first role claim decides the role; every role claim from the provider is still
        // removed below, so unmapped provider roles never reach the principal.
        var roleClaims = idpClaimProvider.GetIdpRoleClaims(claims).ToList();
        var primaryClaim = roleClaims.FirstOrDefault();
        var abacRoleName = GetAbacRoleNameFromJalridexRoleClaim(primaryClaim);
        roleClaims.ForEach(rc => claims.Remove(rc));

        // Runs after the tenant claim is added and the provider role claims are removed, so the
        // added role claim is the only one carrying "mdss_role".
        TryAddMappedRoleClaim(claims, abacRoleName, primaryClaim, tenantId);

        return claims;
    }

    /// <summary>
    /// Added mapped role claim to the identity user claims.
    /// </summary>
    /// <param name="claims">List of identity user claim.</param>
    /// <param name="abacRoleName">The target role definition name from env variable/config.</param>
    /// <param name="jalridexRoleClaim">The source/original JALRIDEX role claim.</param>
    /// <param name="tenantId">Tenant ID from the JALRIDEX request subdomain.</param>
    private static void TryAddMappedRoleClaim(
        List<Claim> claims,
        string abacRoleName,
        Claim jalridexRoleClaim,
        string tenantId)
    {
        // Each check returns without adding a role, so a denied user keeps their other claims but
        // gets no role claim.
        if (abacRoleName is null)
        {
            Serilog.Log.Debug("No valid SSO role was found in JALRIDEX role claim.");
            return;
        }

        if (!ValidSsoRoleNames.Contains(abacRoleName))
        {
            Serilog.Log.Debug("Role {AbacRoleName} is not a valid SSO role for JALRIDEX claim mapping", abacRoleName);
            return;
        }

        // Access is granted only when this deployment or tenant appears in the user's allowed
        // list.
        if (!IsAllowedForCloudDeployment(claims, tenantId))
        {
            Serilog.Log.Debug("Cloud deployment id is set but is not matched in the user's allowed deployments list.");
            return;
        }

        // Falls back to the role name itself when there is no legacy value; in practice every role
        // that reaches this point is in the map.
        var mappedRoleClaimValue = AbacRoleToLegacyClaimValue.GetValueOrDefault(abacRoleName, abacRoleName);

        // The value type "mdss_role" marks this claim as issued here, and Map strips it again on a
        // later pass.
        claims.Add(new Claim(
            ClaimsIdentity.DefaultRoleClaimType,
            mappedRoleClaimValue,
            "mdss_role",
            jalridexRoleClaim.Issuer));
    }

    /// <summary>
    /// Gets the abac role name from an JALRIDEX role claim.
    /// </summary>
    /// <param name="roleClaim">The JALRIDEX role claim from the source SSO provider.</param>
    /// <returns>The abac role name found in the JALRIDEX role claim.</returns>
    private static string GetAbacRoleNameFromJalridexRoleClaim(Claim roleClaim)
    {
        // With no role claim, the user is mapped without any role.
        if (roleClaim is null)
        {
            Serilog.Log.Error("Failed to convert SAML user role. Role claim is missing.");
            return null;
        }

        var abacRoles = new[]
        {
            "SsoAdministrator",
            "SsoReadOnlyAdministrator",
            "TenantAdministrator",
            "SystemAdministrator",
            "ReadOnlyAdministrator"
        };

        // The match ignores case, but the claim value is returned as sent, so "ssoadministrator"
        // returns in lower case and then fails the case-sensitive allow-list check.
        if (abacRoles.Any(role => string.Equals(roleClaim.Value, role, StringComparison.OrdinalIgnoreCase)))
        {
            return roleClaim.Value;
        }

        // Legacy ABAC-role claim value for compatibility
        if (Enum.TryParse<MDSS.UserRole>(roleClaim.Value, out var userRoleEnum))
        {
            // Accepts enum names and numeric strings alike; Enum.TryParse also accepts integers
            // that match no member, and those land in the null arm below.
            Serilog.Log.Warning("SSO provider is using legacy UserRole enum value: {RoleValue}. Please update SSO configuration to use Abac role names.", roleClaim.Value);

            return userRoleEnum switch
            {
                MDSS.UserRole.SsoAdministrator => "SsoAdministrator",
                MDSS.UserRole.SsoReadOnlyAdministrator => "SsoReadOnlyAdministrator",
                MDSS.UserRole.TenantAdministrator => "TenantAdministrator",
                MDSS.UserRole.Administrator => "SystemAdministrator",
                MDSS.UserRole.ReadOnlyAdministrator => "ReadOnlyAdministrator",
                _ => null
            };
        }

        Serilog.Log.Error("Failed to convert SAML user role to Abac role name (claim value:{ClaimValue})", roleClaim.Value);

        return null;
    }

    /// <summary>
    /// Checks whether the SSO user is allowed to use this cloud instance and tenant deployment.
    /// </summary>
    /// <param name="claims">The current claims of the identity user.</param>
    /// <param name="tenantId">The tenant ID received from the JALRIDEX identity request subdomain.</param>
    /// <returns>Return <see langword="true"/> if the SSO user is allowed to use this cloud instance and tenant deployment; otherwise, <see langword="false"/>.</returns>
    private static bool IsAllowedForCloudDeployment(ICollection<Claim> claims, string tenantId)
    {
        var (allowedDeployments, fallbackProps) = GetAllowedDeploymentValues(claims);
        string deploymentId;

        // In multi-tenant mode the tenant from the request is checked; otherwise the single
        // deployment id from the environment is checked.
        if (EnvironmentVariable.MultiTenantEnabled)
        {
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                Serilog.Log.Debug("Missing the tenant id during SSO role mapping.");
                return false;
            }

            deploymentId = tenantId;
        }
        else
        {
            if (string.IsNullOrWhiteSpace(EnvironmentVariable.CloudDeploymentId))
            {
                Serilog.Log.Debug("Cloud Deployment ID is not set in env.");
                return false;
            }

            deploymentId = EnvironmentVariable.CloudDeploymentId;
        }

        // The primary list is checked first; the fallback claim only matters when the primary
        // claim is missing, fails to parse, or lacks the id.
        if (allowedDeployments != null && allowedDeployments.Contains(deploymentId))
        {
            Serilog.Log.Debug("Cloud Deployment ID or tenant was found in user allowed deployments.");
            return true;
        }

        if (fallbackProps?.MdssCloudDeployments != null && fallbackProps.MdssCloudDeployments.Contains(deploymentId))
        {
            Serilog.Log.Debug("Cloud Deployment ID or tenant was found in fallback user allowed deployments.");
            return true;
        }

        Serilog.Log.Debug("Cloud Deployment ID or tenant was not found in user allowed deployments.");
        return false;
    }

    /// <summary>
    /// Retrieve the allowed deployments.
    /// </summary>
    /// <param name="claims">The current claims of the identity user.</param>
    /// <returns>Tuple of Allowed deployments collection and fallback value.</returns>
    private static (IEnumerable<string> AllowDeployments, JalridexAllowedDeploymentsFallback FallbackProps) GetAllowedDeploymentValues(ICollection<Claim> claims)
    {
        // Only the first claim of each type is read; the value is expected to be a JSON array of
        // strings, for example ["t1","t2"].
        var primaryRuntimeProperties = claims.FirstOrDefault(o => o != null && o.Type == JalridexAllowedDeploymentsClaimType);
        var allowedDeployment = Json.JsonParser<IEnumerable<string>>.Deserialize(primaryRuntimeProperties?.Value, null);

        // for fallback - for  unknown reason, only first claim is stored not the whole collection
        var fallbackRuntimeProperties = claims.FirstOrDefault(o => o != null && o.Type == JalridexCompanyAdditionalClaimType);
        var fallbackProps = Json.JsonParser<JalridexAllowedDeploymentsFallback>.Deserialize(fallbackRuntimeProperties?.Value, null);

        return (allowedDeployment, fallbackProps);
    }
}
