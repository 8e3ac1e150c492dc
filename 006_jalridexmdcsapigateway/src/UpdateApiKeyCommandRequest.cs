/*
 * Input for updating a key: the id of the key to change and the new plain value.
 */
using MediatR;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateApiKeyCommandRequest : IRequest<UpdateApiKeyCommandResponse>
    {
        [DataMember] public string Id { get; set; } = null!;

        [DataMember] public string Value { get; set; } = null!;
    }
}
