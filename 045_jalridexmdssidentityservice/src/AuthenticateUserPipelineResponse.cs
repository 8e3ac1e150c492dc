/*
 * Login result: the HandlerResponse status plus, on success, the user's profile fields, the full
 * UserDto, and both tokens with their expiry times. ResponseMessageParams is public, unlike the
 * other members, and carries the wait time when the account is temporarily disabled.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    internal class AuthenticateUserPipelineResponse : HandlerResponse
    {
        internal string FullName { get; set; }

        internal string Email { get; set; }

        internal string UserName { get; set; }

        internal UserRole? Role { get; set; }

        internal UserDto User { get; init; }

        internal string UserId { get; set; }

        internal string AccessToken { get; set; }

        internal DateTime? AccessTokenExpiryTime { get; set; }

        internal string RefreshToken { get; set; }

        internal DateTime? RefreshTokenExpiryTime { get; set; }

        public Dictionary<string, string> ResponseMessageParams { get; set; }
    }
}
