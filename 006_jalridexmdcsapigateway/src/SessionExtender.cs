/*
 * Pushes a refresh token's expiry to one hour from now after a JWT is validated. Extend checks the
 * write throttle first and then the request, and calls the provider's Update only if both allow
 * it. GETs to polling endpoints never extend the session, so background polling cannot keep an
 * idle session alive.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using MongoDB.Bson;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class SessionExtender
    {
        private readonly IRefreshTokenProvider _refreshTokenProvider;

        /// <summary>
        /// Prefixes compared case-insensitively against GET paths. A GET whose path starts with any
        /// of them does not extend the session.
        /// </summary>
        private readonly ISet<string> _pollingApis = new HashSet<string> {
            "/api/settings/license/validation",
            "/api/scan/realtime/",
            "/api/scan/scheduled/",
            "/api/scan/active/",
            "/api/scan/finished/",
            "/api/storage/metadata/"
        };

        public SessionExtender(IRefreshTokenProvider refreshTokenProvider)
        {
            _refreshTokenProvider = refreshTokenProvider ?? throw new ArgumentNullException(nameof(refreshTokenProvider));
        }

        public async Task Extend(TokenValidatedContext context, AuthToken refreshToken, CancellationToken cancellationToken = default)
        {
            if (ShouldThrottleDbWrites(refreshToken))
            {
                return;
            }

            if (!ShouldApiExtendSession(context))
            {
                return;
            }

            await _refreshTokenProvider
                .Update(refreshToken.Id, AuthTokenUpdateDefinitions.ExpirationTime(DateTime.UtcNow.AddHours(1)), cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Example: an expiry 30 seconds past now+1h gives 0.5 minutes, so the write is throttled.
        /// An expiry at now+50min gives 10 minutes, so the write proceeds.
        /// </summary>
        private static bool ShouldThrottleDbWrites(AuthToken authToken)
        {
            return authToken.Expires.Subtract(DateTime.UtcNow.AddHours(1)).Duration().TotalMinutes < 1; // max 1 min delay
        }

        private bool ShouldApiExtendSession(TokenValidatedContext context)
        {
            if (context == null || context.Request.Path == null || string.IsNullOrWhiteSpace(context.Request.Method))
            {
                return false;
            }

            // Every non-GET method extends the session, whatever its path.
            if (!string.Equals(context.Request.Method, "GET", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            var requestPath = context.Request.Path.Value;
            if (requestPath == null)
            {
                return false;
            }

            return _pollingApis.All(pollingApi => !requestPath.ToLowerInvariant().StartsWith(pollingApi, StringComparison.OrdinalIgnoreCase));
        }
    }
}
