/*
 * Carries the outcome of a sign-in. The user's names, email and role, and the access and refresh
 * tokens with their expiry times, are serialized to the client. The result code and the User
 * entity stay internal to the gateway.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AuthenticateUserDto : RestResponse
    {
        internal new enum ResultType
        {
            Success,
            FailedInvalidUserNameOrPassword,
            FailedAccountIsNotActivated,
            FailedTooManyLoginAttempts,
            FailedSsoAuthentication
        }

        /// <summary>
        /// Hides the base Result with this sign-in-specific set of outcomes. It is internal and has
        /// no DataMember, so it is never written to the response.
        /// </summary>
        internal new ResultType Result { get; init; }

        [DataMember] public string UserName { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public UserRole Role { get; set; }
        [DataMember] public string AccessToken { get; set; }
        [DataMember] public DateTime AccessTokenExpiryTime { get; set; }
        [DataMember] public string RefreshToken { get; set; }
        [DataMember] public DateTime RefreshTokenExpiryTime { get; set; }

        internal User User { get; init; }
    }
}
