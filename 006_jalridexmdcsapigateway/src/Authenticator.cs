/*
 * Sets up authentication with JWT bearer as the default scheme and API key as a second scheme.
 * Tokens are checked for signature against a symmetric key built from AppSettings.Secret, and for
 * lifetime with no clock skew; issuer and audience are not checked. After a token passes,
 * OnTokenValidated runs a fixed order of checks. It compares the stored user with the token's name
 * and email, decrypts the UserData claim to find the refresh token, and rejects that token if
 * missing or within a minute of expiry. Otherwise it hands the session to SessionExtender.
 */
using System;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class Authenticator
    {
        private readonly IServiceCollection _serviceCollection;
        private readonly AppSettings _appSettings;

        public Authenticator(AppSettings appSettings, IServiceCollection serviceCollection)
        {
            _serviceCollection = serviceCollection;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Registers on the collection given to the constructor; it has an effect only while
        /// services are still being configured.
        /// </summary>
        public void AddAuthentication()
        {
            _serviceCollection.AddAuthentication(x =>
                {
                    // Because JWT is the default, the API key handler runs only where its scheme
                    // is requested explicitly.
                    x.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                    x.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
                })
                .AddJwtBearer(SetJwtBearerOptions)
                .AddApiKeySupport(_ => { });
        }

        private void SetJwtBearerOptions(JwtBearerOptions x)
        {
            x.Events = new JwtBearerEvents
            {
                OnTokenValidated = OnTokenValidated,
                OnAuthenticationFailed = context =>
                {
                    // The type check is exact, so subclasses of SecurityTokenExpiredException do
                    // not add the header.
                    if (context.Exception.GetType() == typeof(SecurityTokenExpiredException))
                    {
                        // Marks expired tokens in the response so they can be told apart from
                        // other validation failures.
                        context.Response.Headers.Add("Token-Expired", "true");
                    }
                    return Task.CompletedTask;
                },
                OnMessageReceived = context =>
                {
                    // The token is taken from the access_token query value only under /hubs; on
                    // other paths the query value is ignored and the normal Authorization header
                    // applies.
                    var accessToken = context.Request.Query["access_token"];
                    var path = context.HttpContext.Request.Path;

                    if (!string.IsNullOrWhiteSpace(accessToken) && path.StartsWithSegments("/hubs"))
                    {
                        context.Token = accessToken;
                    }

                    return Task.CompletedTask;
                }
            };
            x.RequireHttpsMetadata = false;
            x.SaveToken = true;
            // A zero ClockSkew rejects a token the moment its expiry passes, removing the default
            // tolerance.
            x.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(GetSecretKey()),
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            };
        }

        private byte[] GetSecretKey()
        {
            // Each non-ASCII character in the secret is encoded as '?', and a null secret makes
            // GetBytes throw ArgumentNullException.
            return Encoding.ASCII.GetBytes(_appSettings.Secret);
        }

        private static async Task OnTokenValidated(TokenValidatedContext context)
        {
            // The handler is static, so services are resolved from the request's own scope on each
            // call.
            var userProvider = context.HttpContext.RequestServices.GetRequiredService<IUserProvider>();
            var userId = context.Principal.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            var user = await userProvider.GetById(userId).ConfigureAwait(false);
            if (!IsUserValid(context.Principal, user))
            {
                context.Fail("User is not valid");
                return;
            }

            // The UserData claim holds the refresh token string encrypted to Base64, reversed here
            // with the same AES factory used to create it.
            var tokenId = context.Principal.FindFirstValue(ClaimTypes.UserData);
            var managedAesF =
                context.HttpContext.RequestServices.GetRequiredService<IManagedAesFactory>();
            var managedAes = managedAesF.CreateManagedAes();
            var tokenIdString = managedAes.DecryptUtf8FromBase64(tokenId);
            var tokenProvider = context.HttpContext.RequestServices.GetRequiredService<IRefreshTokenProvider>();

            var refreshToken = await tokenProvider.GetByTokenString(tokenIdString).ConfigureAwait(false);
            if (refreshToken == null)
            {
                context.Fail("Refresh token not found");
                return;
            }

            // Reached only when the user matched and a refresh token was found for the decrypted
            // string.
            await VerifyAndExtendRefreshToken(context, refreshToken, tokenProvider).ConfigureAwait(false);
        }

        private static async Task VerifyAndExtendRefreshToken(TokenValidatedContext context, AuthToken refreshToken,
            IRefreshTokenProvider refreshTokenProvider)
        {
            if (IsAuthTokenExpired(refreshToken))
            {
                context.Fail("Refresh token expired");
                return;
            }
            // Only a token that is not near expiry is passed to SessionExtender, together with the
            // current context.
            var sessionExtender = new SessionExtender(refreshTokenProvider);
            await sessionExtender.Extend(context, refreshToken).ConfigureAwait(false);
        }

        private static bool IsAuthTokenExpired(AuthToken authToken)
        {
            // A token counts as expired one minute before Expires; for example, with Expires at
            // 12:00:30 and now at 11:59:40, 11:59:30 <= 11:59:40, so it is rejected.
            return authToken.Expires.AddMinutes(-1) <= DateTime.UtcNow;
        }
#pragma warning disable CA1031
        /// <summary>
        /// A null user is invalid; string.Equals on two strings is ordinal and case-sensitive, so
        /// "Bob" and "bob" do not match.
        /// </summary>
        private static bool IsUserValid(ClaimsPrincipal claimsPrincipal, User user)
        {
            var name = claimsPrincipal.FindFirstValue(ClaimTypes.Name);
            var sAMAccountName = claimsPrincipal.FindFirstValue(ClaimTypes.Email);
            //check if name and email match the ones in DB for the same user
            //security vulnerability on cases where the app data folder is wiped out and if the new user has the same user id
            return user != null
                       && string.Equals(user.UserName, name)
                       && string.Equals(user.Email, sAMAccountName);
        }
    }
}
