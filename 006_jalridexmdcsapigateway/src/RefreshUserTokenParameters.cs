/*
 * Reuses the access and refresh token fields unchanged as the refresh request.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RefreshUserTokenParameters : AuthTokenParameters
    {
    }
}
