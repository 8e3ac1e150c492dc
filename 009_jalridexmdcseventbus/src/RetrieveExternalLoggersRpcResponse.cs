/*
 * RPC reply listing external logger configurations, alongside the inherited result fields.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class RetrieveExternalLoggersRpcResponse : RpcResponse
    {
        [DataMember]
        public IEnumerable<ExternalLoggerConfigRpcMessage> Entries { get; set; }
    }
}
