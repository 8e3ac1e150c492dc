/*
 * Names the storage and the Terraform command to run. Required on the enum never fails, since an
 * unset enum is still 0.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RunEventBridgeTerraformScriptCommandRequest : IRequest<RunEventBridgeTerraformScriptCommandResponse>
    {
        [DataMember]
        [Required]
        public string StorageId { get; set; }

        [DataMember]
        [Required]
        public TerraformCommandEnum TerraformCommand { get; set; }
    }
}
