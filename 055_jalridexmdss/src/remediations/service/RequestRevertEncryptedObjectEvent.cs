using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Request to revert the changes made to the encrypted object
/// </summary>
[DataContract]
public sealed class RequestRevertEncryptedObjectEvent : EventBusInternalMessage
{
    /// <summary>
    /// UserId uses the default member name, unlike ObjectId, so renaming the property changes its
    /// wire name.
    /// </summary>
    [DataMember]
    public string? UserId { get; set; }
    [DataMember(Name = "ObjectId")]
    public string? ObjectId { get; set; }
}
