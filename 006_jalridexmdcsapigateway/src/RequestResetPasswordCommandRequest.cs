using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RequestResetPasswordCommandRequest : IRequest<RequestResetPasswordCommandResponse>
    {
        [DataMember] // Could be the user's email or the Username
        [Required]
        public string UserInput { get; set; }

        /// <summary>
        /// Not bound from the request body; it is set on the server side.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSmtpConfigConfigured { get; set; }

        // internal fields, used by event handlers
        [IgnoreDataMember]
        public User User { get; set; } = null!;
    }
}
