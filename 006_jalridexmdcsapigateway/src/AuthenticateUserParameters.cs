/*
 * Login request body. Both fields are nullable in the type but marked Required, so data-annotation
 * validation rejects a missing user name or password.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AuthenticateUserParameters
    {
        [DataMember]
        [Required(ErrorMessage = "User name can not be empty")]
        public string? UserName { get; set; }

        [DataMember]
        [Required(ErrorMessage = "Password can not be empty")]
        public string? Password { get; set; }
    }
}
