/*
 * OneDrive source of a legacy storage, identified only by its group.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class OneDriveSourceLegacy214 : StorageSourceLegacy214
{
    [DataMember]
    public string Group { get; set; }
}
