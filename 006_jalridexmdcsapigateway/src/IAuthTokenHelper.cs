/*
 * Creates JWT access tokens and refresh tokens, reads a ClaimsPrincipal back from an access token,
 * and checks AuthToken expiry. An access token needs an existing refresh token, so
 * GenerateRefreshToken comes first.
 */
using jalridex.mdcs.models;
using System.Security.Claims;

namespace jalridex.mdcs.api.gateway
{
    internal interface IAuthTokenHelper
    {
        JwtToken GenerateJwtAccessToken(User user, AuthToken refreshToken);
        AuthToken GenerateRefreshToken(string userId);
        ClaimsPrincipal GetPrincipalFromAccessToken(string token);
        bool IsAuthTokenExpired(AuthToken token);
    }
}
