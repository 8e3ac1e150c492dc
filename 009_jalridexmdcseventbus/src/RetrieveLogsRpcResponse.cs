/*
 * RPC reply carrying log entries and a total count. TotalCount is sent as its own field and is not
 * computed from Entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class RetrieveLogsRpcResponse : RpcResponse
    {
        [DataMember]
        public IEnumerable<SerilogLogRpcMessage> Entries { get; set; }
        [DataMember]
        public long TotalCount { get; set; }
    }
}
