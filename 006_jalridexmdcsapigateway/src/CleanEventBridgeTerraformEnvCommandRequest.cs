/*
 * Carries the storage id for the EventBridge clean request; the id is a required data-contract
 * member.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class CleanEventBridgeTerraformEnvCommandRequest : IRequest<CleanEventBridgeTerraformEnvCommandResponse>
    {
        [DataMember]
        [Required]
        public string StorageId { get; set; }
    }
}
