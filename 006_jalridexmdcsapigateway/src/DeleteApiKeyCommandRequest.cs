/*
 * Input for deleting a key: the id of the key to remove.
 */
using MediatR;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class DeleteApiKeyCommandRequest : IRequest<DeleteApiKeyCommandResponse>
    {
        [DataMember] public string Id { get; set; } = null!;
    }
}
