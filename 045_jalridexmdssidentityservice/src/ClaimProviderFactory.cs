using System.Security.Claims;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

/// <summary>Reads the claims an identity provider issues: which one identifies the user and which carry its roles.</summary>
public interface ISsoClaimProvider
{
    /// <summary>The user's SSO identifier claim and the role name that the role mappers put on the identity (null when none).</summary>
    (Claim UserIdentifierClaim, string? MappedRole) CreateClaims(ClaimsIdentity identity);

    /// <summary>The provider's own role/group claims (not the ones the role mappers added).</summary>
    IEnumerable<Claim> GetIdpRoleClaims(IEnumerable<Claim> claims);
}

public interface IClaimProviderFactory
{
    ISsoClaimProvider CreateSsoClaimProvider(SingleSignOnProvider? ssoProvider);
}

public sealed class ClaimProviderFactory : IClaimProviderFactory
{
    public ISsoClaimProvider CreateSsoClaimProvider(SingleSignOnProvider? ssoProvider) => ssoProvider switch
    {
        SingleSignOnProvider.Azure => new SsoClaimProvider(["http://schemas.microsoft.com/identity/claims/objectidentifier", "oid"],
            [ClaimTypes.Role, "roles", "groups"]),
        SingleSignOnProvider.Adfs => new SsoClaimProvider([], [ClaimTypes.Role, "http://schemas.xmlsoap.org/claims/Group"]),
        SingleSignOnProvider.Jalridex => new SsoClaimProvider([], [ClaimTypes.Role, "custom:role", "cognito:groups"]),
        _ => new SsoClaimProvider([], [ClaimTypes.Role, "roles", "groups"])
    };

    private sealed class SsoClaimProvider(string[] identifierTypes, string[] roleTypes) : ISsoClaimProvider
    {
        private const string MappedRoleValueType = "mdss_role";
        private static readonly string[] FallbackIdentifierTypes = [ClaimTypes.NameIdentifier, "sub", ClaimTypes.Upn, ClaimTypes.Email];

        public (Claim UserIdentifierClaim, string? MappedRole) CreateClaims(ClaimsIdentity identity)
        {
            var identifier = identifierTypes.Concat(FallbackIdentifierTypes)
                .Select(type => identity.FindFirst(type))
                .FirstOrDefault(claim => !string.IsNullOrWhiteSpace(claim?.Value))
                ?? throw new InvalidOperationException("The identity carries no user identifier claim");
            var mappedRole = identity.Claims.FirstOrDefault(c => c.ValueType == MappedRoleValueType)?.Value;
            return (identifier, mappedRole);
        }

        public IEnumerable<Claim> GetIdpRoleClaims(IEnumerable<Claim> claims) =>
            claims.Where(c => c.ValueType != MappedRoleValueType && roleTypes.Contains(c.Type));
    }
}
