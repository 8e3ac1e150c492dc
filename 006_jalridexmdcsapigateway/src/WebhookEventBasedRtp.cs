using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to serialize/deserialize the metadata for webhook discovery
/// </summary>
[DataContract]
public sealed class WebhookEventBasedRtp
{
    /// <summary>
    /// Event based Real-Time metadata
    /// </summary>
    [Required]
    [DataMember]
    public string Metadata
    {
        // Required applies only where data annotations are validated; the text is passed on as raw
        // serialized metadata.
        get;
        set;
    } = null!;

    /// <summary>
    /// The scanned storage client_id or storage name. The storage _id cannot be used.
    /// </summary>
    [Required]
    [DataMember]
    public string StorageClientId
    {
        // The lookup tries the client id first, then the storage name.
        get;
        set;
    } = null!;
}
