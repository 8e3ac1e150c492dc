/*
 * Registration request fields checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class RegisterUserParameters
    {
        /// <summary>
        /// Required rejects null and, with default settings, empty or whitespace strings.
        /// </summary>
        [DataMember]
        [Required(ErrorMessage = "Full name can not be empty")]
        public string? FullName { get; set; }

        [DataMember]
        [Required(ErrorMessage = "User name can not be empty")]
        public string? UserName { get; set; }

        /// <summary>
        /// MinLength passes a null value, so only a given password shorter than 12 characters
        /// fails.
        /// </summary>
        [DataMember]
        [MinLength(12, ErrorMessage = "Password must be at least 12 characters long")]
        public string? Password { get; set; }

        /// <summary>
        /// EmailAddress also passes null, so Email may be left out.
        /// </summary>
        [DataMember]
        [EmailAddress(ErrorMessage = "Please provide a valid email")]
        public string? Email { get; set; }
    }
}
