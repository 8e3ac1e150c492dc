namespace jalridex.mdss.identity.service;

/// <summary>
/// Contains authentication-related constants used throughout the Identity Service.
/// </summary>
internal static class AuthenticationConstants
{
    /// <summary>
    /// The default authentication scheme name used by the Identity Service.
    /// </summary>
    public const string DefaultAuthenticationScheme = "IdentityServiceAuthenticationScheme";

    /// <summary>
    /// Default cookie expiration time in hours for one hour session timeout.
    /// </summary>
    public const int OneHourCookieExpiration = 1;

    /// <summary>
    /// Claim type for API key scope permissions.
    /// </summary>
    public const string ClaimApiKeyScope = "scope";

    /// <summary>
    /// Authentication provider identifier for API key based authentication.
    /// </summary>
    public const string ApiKeyAuthProvider = "98";

    /// <summary>
    /// Authentication provider identifier for local user credentials authentication.
    /// </summary>
    public const string LocalAuthProvider = "99";

    /// <summary>
    /// Claim type for identifying the authentication provider.
    /// </summary>
    public const string ClaimAuthProvider = "AuthProvider";

    /// <summary>
    /// Claim type for authentication type.
    /// </summary>
    public const string ClaimAuthType = "AuthType";

    /// <summary>
    /// Claim type for SSO session identifier.
    /// </summary>
    public const string ClaimSsoSessionId = "SsoSessionId";

    /// <summary>
    /// Claim type for tenant identifier.
    /// </summary>
    public const string ClaimTenantId = "TenantId";

    /// <summary>
    /// Claim type for token expiration timestamp.
    /// </summary>
    public const string ClaimTokenExpiration = "exp";

    /// <summary>
    /// JWT token issuer identifier.
    /// </summary>
    public const string JwtTokenIssuer = "jalridex.mdss.identity.service";

    /// <summary>
    /// JWT token audience identifier.
    /// </summary>
    public const string JwtTokenAudience = "jalridex.mdss.api";
}
