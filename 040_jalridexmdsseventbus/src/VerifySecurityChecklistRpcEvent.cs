/*
 * Carries a single storage id as the whole request.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class VerifySecurityChecklistRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(StorageId))] 
    public string StorageId { get; set; }
}
