/*
 * Base for discovery details, serialized with a DbFileId data member.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.models
{
    [DataContract]
    public abstract class FileDiscoveryDetails
    {
        [DataMember(Name = "DbFileId")] public string DbFileId { get; set; }
    }
}
