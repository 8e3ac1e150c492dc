/*
 * Carries an access token and a refresh token back to the caller as a REST response, each paired
 * with its own expiry time.
 */
using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class AuthTokenDto : RestResponse
    {
        [DataMember]
        public string AccessToken { get; set; }

        [DataMember]
        public DateTime AccessTokenExpiryTime { get; set; }

        [DataMember]
        public string RefreshToken { get; set; }

        [DataMember]
        public DateTime RefreshTokenExpiryTime { get; set; }
    }
}
