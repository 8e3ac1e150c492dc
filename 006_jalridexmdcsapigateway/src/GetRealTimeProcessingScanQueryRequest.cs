/*
 * Query naming the storage whose real-time NewFiles scan is wanted.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetRealTimeProcessingScanQueryRequest : IRequest<GetRealTimeProcessingScanQueryResponse>
{
    internal string StorageId { get; init; }
}
