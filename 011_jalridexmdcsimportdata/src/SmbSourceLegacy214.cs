/*
 * SMB source of a legacy storage, given only by its share path.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class SmbSourceLegacy214 : StorageSourceLegacy214
{
    [DataMember]
    public string SharePath { get; set; }
}
