/*
 * Creates and checks the identity service's JWTs. A refresh token is generated first, and its
 * TokenString is passed to GenerateJwtAccessToken, which embeds it. Both tokens get an expiry
 * computed from EnvironmentVariable.TokenExpiryHours at the moment of issue. ValidateToken checks
 * a token against the same key, issuer and audience.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Issues the service's HS256 access tokens (signed with AppSettings.Secret, lifetime TOKEN_EXPIRY_TIME_HOURS) and
/// the refresh tokens they point to, stored AES-encrypted: the access token carries its refresh token's string
/// AES-encrypted again in UserData.
/// </summary>
internal sealed class AuthTokenHelper(IOptions<AppSettings> appSettings, IManagedAesFactory managedAesFactory) : IAuthTokenHelper
{
    /// <summary>
    /// The key is rebuilt on every use from the current options, so signing and validation always
    /// use the configured Secret as ASCII bytes.
    /// </summary>
    private SymmetricSecurityKey SigningKey => new(Encoding.ASCII.GetBytes(appSettings.Value.Secret));

    public JwtToken GenerateJwtAccessToken(UserDto user, AuthToken refreshToken, string authProvider = AuthenticationConstants.LocalAuthProvider,
        string ssoType = "", string ssoSessionId = "", string? tenantId = null)
    {
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id),
            new(ClaimTypes.Name, user.UserName),
            new(ClaimTypes.Email, user.Email),
#pragma warning disable CS0618
            new(ClaimTypes.Role, user.Role.ToString()),
#pragma warning restore CS0618
            new(ClaimTypes.UserData, managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(refreshToken.TokenString)),
            new(AuthenticationConstants.ClaimAuthProvider, authProvider),
            new(AuthenticationConstants.ClaimAuthType, ssoType),
            new(AuthenticationConstants.ClaimSsoSessionId, ssoSessionId),
        };
        // Besides the single deprecated role above, each entry of user.Roles adds another Role
        // claim, so a token can carry several roles. The tenant claim is added only for a
        // non-blank tenantId.
        claims.AddRange(user.Roles.Select(r => new Claim(ClaimTypes.Role, r)));
        if (!string.IsNullOrWhiteSpace(tenantId))
            claims.Add(new Claim(AuthenticationConstants.ClaimTenantId, tenantId));

        var descriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = AuthenticationConstants.JwtTokenIssuer,
            Audience = AuthenticationConstants.JwtTokenAudience,
            Expires = DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours),
            SigningCredentials = new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256Signature)
        };
        var handler = new JwtSecurityTokenHandler();
        return new JwtToken { Token = handler.WriteToken(handler.CreateToken(descriptor)) };
    }

    public AuthToken GenerateRefreshToken(string userId) => new()
    {
        Id = Guid.CreateVersion7().ToString(),
        UserId = userId,
        TokenType = AuthTokenType.SessionToken,
        TokenString = managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(Convert.ToBase64String(RandomNumberGenerator.GetBytes(64))),
        Expires = DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours)
    };

    /// <summary>
    /// Zero clock skew applies the expiry exactly, without the handler's default tolerance. The
    /// signature, issuer, audience and lifetime are all checked.
    /// </summary>
    public ClaimsPrincipal? ValidateToken(string token) =>
        new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = SigningKey,
            ValidIssuer = AuthenticationConstants.JwtTokenIssuer,
            ValidAudience = AuthenticationConstants.JwtTokenAudience,
            ValidateLifetime = true,
            ClockSkew = TimeSpan.Zero
        }, out _);
}
