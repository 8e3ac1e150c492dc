/*
 * REST reply for script generation; it adds the storage id and the Terraform script text to
 * RestResponse.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GenerateEventBridgeTerraformScriptCommandResponse : RestResponse
    {
        [DataMember]
        public string StorageId { get; set; }

        [DataMember]
        public string TerraformScript { get; set; }
    }
}
