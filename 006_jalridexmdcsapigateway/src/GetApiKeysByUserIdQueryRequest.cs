/*
 * Input for listing keys: the id of the user whose keys are returned, as a data member.
 */
using MediatR;
using System.Runtime.Serialization;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetApiKeysByUserIdQueryRequest : IRequest<GetApiKeysByUserIdQueryResponse>
    {
        [DataMember] public string UserId { get; set; } = null!;
    }
}
