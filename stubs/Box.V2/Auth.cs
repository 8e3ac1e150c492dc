// Stands in for the Box SDK (Box.V2): the session a client holds, and JWT sign-in as the app's service
// account (admin) or as an enterprise user. The token names the enterprise and the user it acts as.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Exceptions;

namespace Box.V2.Auth
{
    public interface IAuthRepository
    {
        OAuthSession Session { get; }
    }

    public sealed class OAuthSession
    {
        public OAuthSession(string accessToken, string refreshToken, int expiresIn, string tokenType)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresIn = expiresIn;
            TokenType = tokenType;
        }

        public string AccessToken { get; }
        public string RefreshToken { get; }
        public int ExpiresIn { get; }
        public string TokenType { get; }
    }

    internal sealed class AuthRepository : IAuthRepository
    {
        public AuthRepository(OAuthSession session) => Session = session;

        public OAuthSession Session { get; }
    }
}

namespace Box.V2.JWTAuth
{
    public sealed class BoxJWTAuth
    {
        private readonly IBoxConfig _config;

        public BoxJWTAuth(IBoxConfig boxConfig)
        {
            _config = boxConfig ?? throw new ArgumentNullException(nameof(boxConfig));
        }

        /// <summary>
        /// The service account is created in the local store the first time an admin token is asked
        /// for.
        /// </summary>
        public string AdminToken() => Token(Enterprise().EnsureServiceAccount(_config.ClientId));

        public string UserToken(string userId)
        {
            if (Enterprise().User(userId) == null)
            {
                throw BoxException.Of(HttpStatusCode.BadRequest, "invalid_grant", "Please check the 'sub' claim: user " + userId);
            }

            return Token(userId);
        }

        public BoxClient AdminClient(string adminToken) => Client(adminToken);

        /// <summary>
        /// userId is ignored, and the client acts as the user named inside the token.
        /// </summary>
        public BoxClient UserClient(string userToken, string userId) => Client(userToken);

        private BoxStore Enterprise()
        {
            if (string.IsNullOrWhiteSpace(_config.ClientId) || string.IsNullOrWhiteSpace(_config.ClientSecret) ||
                string.IsNullOrWhiteSpace(_config.EnterpriseId))
            {
                throw BoxException.Of(HttpStatusCode.BadRequest, "invalid_client", "The client credentials are not valid");
            }

            return new BoxStore(_config.EnterpriseId);
        }

        /// <summary>
        /// Tokens are made locally with no call to Box, and their expiry is never checked, though
        /// the session states 3600 seconds.
        /// </summary>
        private string Token(string userId) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(
                $"{_config.EnterpriseId}\n{userId}\n{Convert.ToHexString(RandomNumberGenerator.GetBytes(16))}"));

        /// <summary>The enterprise, user and nonce a token names; empty when it is not one of these tokens.</summary>
        internal static string[] Claims(string token)
        {
            try
            {
                var claims = Encoding.UTF8.GetString(Convert.FromBase64String(token ?? string.Empty)).Split('\n');
                return claims.Length == 3 ? claims : Array.Empty<string>();
            }
            catch (FormatException)
            {
                return Array.Empty<string>();
            }
        }

        private BoxClient Client(string token)
        {
            var claims = Claims(token);
            if (claims.Length != 3 || claims[0] != _config.EnterpriseId)
            {
                throw BoxException.Of(HttpStatusCode.Unauthorized, "invalid_token", "The access token is not valid");
            }

            return new BoxClient(_config, new OAuthSession(token, null, 3600, "bearer"), new BoxStore(claims[0], claims[1]));
        }
    }
}
