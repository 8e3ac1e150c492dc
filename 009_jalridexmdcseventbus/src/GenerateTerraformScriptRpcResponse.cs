/*
 * RPC reply carrying a terraform script and a storage id, plus the result, key and message
 * inherited from RpcResponse.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class GenerateTerraformScriptRpcResponse : RpcResponse
    {
        [DataMember]
        public string TerraformScript { get; set; }
        [DataMember]
        public string StorageId { get; set; }
    }
}
