/*
 * Reply listing external logger configurations. Entries may be null or empty, and the two stay
 * distinct after serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class RetrieveExternalLoggersRpcResponse : RpcResponse
{
    [DataMember]
    public IEnumerable<ExternalLoggerConfigRpcMessage> Entries { get; set; }
}
