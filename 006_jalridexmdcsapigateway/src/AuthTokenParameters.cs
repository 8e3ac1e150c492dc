/*
 * Holds an access token and a refresh token that a caller sends in as serialized request data.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class AuthTokenParameters
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public string RefreshToken { get; set; }
    }
}
