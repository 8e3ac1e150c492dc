/*
 * Carries a storage id and an enabled flag. A sender that omits the flag sends false, because bool
 * defaults to false.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class UpdateSecurityChecklistActivationRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(StorageId))]
    public string StorageId { get; set; }
    
    [DataMember(Name = nameof(IsEnabled))]
    public bool IsEnabled { get; set; }
}
