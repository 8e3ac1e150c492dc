using System;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to serialize/deserialize the metadata for webhook discovery
/// </summary>
[DataContract]
public sealed class WebHookMetadataRtp
{
    /// <summary>
    ///     Creates a new metadata instance for webhook RTP discovery
    /// </summary>
    /// <param name="serializedEventMetadata">
    ///     The serialized event meta data sent by the respective storage for RTP event-based
    ///     processing
    /// </param>
    public WebHookMetadataRtp(string serializedEventMetadata)
    {
        // Null is rejected here; empty or blank text is allowed through and rejected later by the
        // JSON check in the handler.
        SerializedEventMetadata = serializedEventMetadata ?? throw new ArgumentNullException(nameof(serializedEventMetadata));
    }

    /// <summary>
    ///     Serialized metadata coming from the storage
    /// </summary>
    [DataMember] 
    public string SerializedEventMetadata { get; set; }
}
