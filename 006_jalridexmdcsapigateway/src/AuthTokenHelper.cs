/*
 * Creates and checks the tokens of a login session. GenerateRefreshToken makes a random session
 * token, and GenerateJwtAccessToken signs an access token with the configured secret that expires
 * together with that refresh token. GetPrincipalFromAccessToken reads the claims back.
 * IsAuthTokenExpired compares a stored token with the current UTC time.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Issues the HMAC-signed access token the Authenticator checks: user id, name and e-mail, role,
    /// and the AES-encrypted refresh token string, which ties the access token to its session.
    /// </summary>
    internal sealed class AuthTokenHelper : IAuthTokenHelper
    {
        /// <summary>
        /// Access tokens share this expiry: for a refresh token created at 10:00 UTC, both stop at
        /// 11:00.
        /// </summary>
        private static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromHours(1);
        private readonly byte[] _key;
        private readonly IManagedAesFactory _managedAesFactory;

        public AuthTokenHelper(IOptions<AppSettings> appSettings, IManagedAesFactory managedAesFactory)
        {
            // The secret's ASCII bytes both sign and validate, so changing the secret invalidates
            // every access token already issued.
            _key = Encoding.ASCII.GetBytes(appSettings.Value.Secret);
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        public JwtToken GenerateJwtAccessToken(User user, AuthToken refreshToken)
        {
            // A fresh AES instance encrypts the refresh string, so the raw value never appears in
            // the JWT payload, which anyone holding the token can read.
            var descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.NameIdentifier, user.Id),
                    new Claim(ClaimTypes.Name, user.UserName),
                    new Claim(ClaimTypes.Email, user.Email),
                    new Claim(ClaimTypes.Role, user.Role.ToString()),
                    new Claim(ClaimTypes.UserData, _managedAesFactory.CreateManagedAes().EncryptUtf8ToBase64(refreshToken.TokenString))
                }),
                Expires = refreshToken.Expires,
                SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(_key), SecurityAlgorithms.HmacSha256Signature)
            };
            var handler = new JwtSecurityTokenHandler();
            return new JwtToken { Token = handler.WriteToken(handler.CreateToken(descriptor)) };
        }

        /// <summary>
        /// 64 random bytes give an 88-character Base64 string ending in "==", which is the value
        /// GetByTokenString looks up.
        /// </summary>
        public AuthToken GenerateRefreshToken(string userId) => new()
        {
            UserId = userId,
            TokenType = AuthTokenType.SessionToken,
            TokenString = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)),
            Expires = DateTime.UtcNow.Add(RefreshTokenLifetime)
        };

        /// <summary>
        /// Checks the signature only, so an expired access token still names its user; null when it is not ours.
        /// </summary>
        public ClaimsPrincipal GetPrincipalFromAccessToken(string token)
        {
            var parameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(_key),
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = false
            };
            try
            {
                var principal = new JwtSecurityTokenHandler().ValidateToken(token, parameters, out var securityToken);
                // Returns the principal only for a JWT whose header names HmacSha256, so a token
                // validated under any other algorithm still yields null.
                return securityToken is JwtSecurityToken jwt && jwt.Header.Alg == SecurityAlgorithms.HmacSha256 ? principal : null;
            }
            catch (Exception exception) when (exception is SecurityTokenException or ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Expires is compared with UtcNow, so it must be stored in UTC; a token that expires
        /// exactly now already counts as expired.
        /// </summary>
        public bool IsAuthTokenExpired(AuthToken token) => token.Expires <= DateTime.UtcNow;
    }
}
