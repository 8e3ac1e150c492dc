/*
 * Role-change request naming a user id and a role. Both are required, so validation rejects a
 * null, empty or whitespace value for either.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateUserRoleParameters
    {
        [DataMember]
        [Required(ErrorMessage = "You must specify a UserId")]
        public string? UserId { get; set; }

        [DataMember]
        [Required(ErrorMessage = "You must specify a role for this user")]
        public string? Role { get; set; }
    }
}
