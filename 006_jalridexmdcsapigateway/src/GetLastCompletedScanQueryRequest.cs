/*
 * Query naming the storage whose last completed scan is wanted.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetLastCompletedScanQueryRequest : IRequest<GetLastCompletedScanQueryResponse>
{
    internal string StorageId { get; init; }
}
