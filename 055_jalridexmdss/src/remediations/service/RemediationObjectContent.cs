using System.Runtime.Serialization;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// This will be used when handling of a object is required
/// </summary>
[DataContract]
internal sealed class RemediationObjectContent
{
    /// <summary>
    /// MetadefenderCoreId is optional, so content built for a protocol alone leaves it null.
    /// </summary>
    public RemediationObjectContent(
        ProtocolType protocolType,
        string?      metadefenderCoreId = null
    )
    {
        this.ProtocolType = protocolType;
        MetadefenderCoreId = metadefenderCoreId;
    }

    /// <summary>
    /// Both properties are settable so the data contract serializer can fill them when reading a
    /// message back.
    /// </summary>
    [DataMember]
    public string? MetadefenderCoreId { get; set; }

    [DataMember]
    public ProtocolType ProtocolType { get; set; }
}
