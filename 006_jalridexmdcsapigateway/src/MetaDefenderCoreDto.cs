/*
 * Data contracts for MetaDefender Core servers: a single server's connection settings, a list
 * wrapper, and a pool that groups servers with the storages using it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class MetaDefenderCoreDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Url { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string ApiKey { get; set; }
        [DataMember] public TimeSpan Timeout { get; set; }
        [DataMember] public string UserAgent { get; set; }
        [DataMember] public string WorkflowRule { get; set; }
    }

    [DataContract]
    public sealed class EnumerateMetaDefenderCoreServersDto
    {
        [DataMember] public IEnumerable<MetaDefenderCoreDto> Entries { get; set; }
    }

    /// <summary>
    /// A named pool linking its MetaDefender Core servers (MdCores) to the storages in UsedBy.
    /// </summary>
    [DataContract]
    public sealed class CorePoolDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public IEnumerable<StorageLiteDto> UsedBy { get; set; }
        [DataMember] public IEnumerable<MetaDefenderCoreDto> MdCores { get; set; }
    }

    /// <summary>
    /// Minimal storage reference, id and name only, used inside CorePoolDto.
    /// </summary>
    [DataContract]
    public sealed class StorageLiteDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
    }
}
