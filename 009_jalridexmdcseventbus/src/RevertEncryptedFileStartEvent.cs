/*
 * File message adding a UserId to the inherited FileId and MetaDefenderCoreId.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RevertEncryptedFileStartEvent : FileEvent
{
    [DataMember(Name = "UserId")]
    public string UserId { get; set; }

}
