/*
 * Input for adding a key: the owning user's id and the plain key value, both serialized data
 * members.
 */
using MediatR;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AddApiKeyCommandRequest : IRequest<AddApiKeyCommandResponse>
    {
        [DataMember] public string UserId { get; set; } = null!;

        [DataMember] public string Value { get; set; } = null!;
    }
}
