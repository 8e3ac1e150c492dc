using System.Security.Claims;

namespace jalridex.mdss.identity.service;

internal static class ClaimsIdentityHelper
{
    private static readonly string[] EmailClaimTypes = [ClaimTypes.Email, "email", ClaimTypes.Upn, "upn", "preferred_username", ClaimTypes.Name];

    /// <summary>The identity's email, else its UPN or user name; an identity with none of them is refused.</summary>
    public static Claim ResolveEmailOrUpn(ClaimsIdentity identity) =>
        EmailClaimTypes.Select(identity.FindFirst).FirstOrDefault(c => !string.IsNullOrWhiteSpace(c?.Value))
        ?? throw new SsoAuthPropertiesException("Email not found");
}

internal static class PrincipalExtensions
{
    public static string? FindFirstValue(ClaimsPrincipal principal, string claimType) => principal.FindFirst(claimType)?.Value;
}

internal static class CookieHelper
{
    /// <summary>Options of a cookie that scripts cannot read (tokens).</summary>
    public static CookieOptions CreateNonReadableCookieOptions(DateTime? expires = null) => Create(true, expires);

    /// <summary>Options of a cookie that the web UI reads (expiry times, authentication type).</summary>
    public static CookieOptions CreateReadableCookieOptions(DateTime? expires = null) => Create(false, expires);

    private static CookieOptions Create(bool httpOnly, DateTime? expires) => new()
    {
        HttpOnly = httpOnly,
        Secure = true,
        SameSite = SameSiteMode.Strict,
        Path = "/",
        Expires = expires
    };
}
