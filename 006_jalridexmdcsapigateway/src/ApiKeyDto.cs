/*
 * Data-contract shapes for an API key with its scope, type, creation time and optional details
 * about its owner.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ApiKeyDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public ApiKeyScope Scope { get; set; }
        [DataMember] public ApiKeyType Type { get; set; }
        [DataMember] public ApiKeyDetailsDto Details { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
    }

    /// <summary>
    /// KnownType lets the data-contract serializer handle ApiKeyUserDetailsDto where Details is
    /// typed as the abstract base; any further details subclass needs its own KnownType entry.
    /// </summary>
    [DataContract]
    [KnownType(typeof(ApiKeyUserDetailsDto))]
    public abstract class ApiKeyDetailsDto
    {
    }

    [DataContract]
    public sealed class ApiKeyUserDetailsDto : ApiKeyDetailsDto
    {
        [DataMember] public string UserId { get; set; }
    }
}
