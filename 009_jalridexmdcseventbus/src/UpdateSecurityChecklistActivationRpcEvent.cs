/*
 * Carries a StorageId and an IsEnabled flag, which is false whenever the sender leaves it unset.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class UpdateSecurityChecklistActivationRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = "StorageId")]
    public string StorageId { get; set; }

    [DataMember(Name = "IsEnabled")]
    public bool IsEnabled { get; set; }
}
