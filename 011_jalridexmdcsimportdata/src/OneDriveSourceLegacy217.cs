/*
 * Data contract that adds a Group name to the shared storage source base.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class OneDriveSourceLegacy217 : StorageSourceLegacy217
{
    [DataMember] public string Group { get; set; }
}
