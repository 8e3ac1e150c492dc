/*
 * Data contract naming a Box item by parent and file ID; the constructor always sets
 * StorageProtocolType to the class's constant 2, which the public setter can later change.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.box;

[DataContract]
public sealed class BoxObjectSource
{
    private const int BoxProtocolType = 2;

    [DataMember]
    public string ParentId { get; set; }

    [DataMember]
    public string FileId { get; set; }

    [DataMember]
    public int StorageProtocolType { get; set; }

    public BoxObjectSource(string parentId, string fileId)
    {
        ParentId = parentId;
        FileId = fileId;
        StorageProtocolType = BoxProtocolType;
    }
}
