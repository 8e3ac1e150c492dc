/*
 * Extends the registration fields with a required role, so a request through this type must name
 * one.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class CreateUserParameters : RegisterUserParameters
    {
        [DataMember]
        [Required(ErrorMessage = "You must assign a role to this user")]

        public string? Role { get; set; }
    }
}
