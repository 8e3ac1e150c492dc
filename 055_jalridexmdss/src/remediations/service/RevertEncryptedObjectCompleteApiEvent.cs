using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Notify that revert object is complete
/// </summary>
[DataContract]
public sealed class RevertEncryptedObjectCompleteApiEvent : EventBusInternalMessage
{
    /// <summary>
    /// The internal identity of the object.
    /// </summary>
    [DataMember(Name = "ObjectId")]
    public string? ObjectId { get; set; }
    /// <summary>
    /// Explicit member names keep the wire names fixed if the properties are renamed. DecryptStatus
    /// is always present, while Result may be null.
    /// </summary>
    [DataMember(Name = "UserId")]
    public string? UserId { get; set; }

    [DataMember(Name = "DecryptStatus")]
    public TriggeredActionStatus DecryptStatus { get; set; }

    [DataMember(Name = "Result")]
    public RevertEncryptionResult? Result { get; set; }
}
