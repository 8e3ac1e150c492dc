using System.Security.Claims;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Helper service for JWT token generation and validation
/// </summary>
public interface IAuthTokenHelper
{
    /// <summary>
    /// Generate JWT access token
    /// </summary>
    /// <param name="user">User DTO</param>
    /// <param name="refreshToken">Refresh token</param>
    /// <param name="authProvider">Authentication provider (ApiKeyAuthProvider, SSO provider, or LocalAuthProvider)</param>
    /// <param name="ssoType">SSO type if authenticated via SSO</param>
    /// <param name="ssoSessionId">SSO session ID for tracking SSO sessions</param>
    /// <param name="tenantId">Optional tenant ID</param>
    /// <returns>JWT token</returns>
    JwtToken GenerateJwtAccessToken(
        UserDto user,
        AuthToken refreshToken,
        string authProvider = AuthenticationConstants.LocalAuthProvider,
        string ssoType = "",
        string ssoSessionId = "",
        string? tenantId = null);

    /// <summary>
    /// Generate refresh token
    /// </summary>
    AuthToken GenerateRefreshToken(string userId);

    /// <summary>
    /// Validate JWT token
    /// </summary>
    ClaimsPrincipal? ValidateToken(string token);
}
