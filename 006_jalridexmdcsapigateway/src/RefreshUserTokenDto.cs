/*
 * Extends the token response with an internal outcome code that separates success from not-found,
 * expired, invalid-JWT and generic refresh failures.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RefreshUserTokenDto : AuthTokenDto
    {
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success,
            Failed,
            NotFound,
            Expired,
            JwtNotValid
        }
    }
}
