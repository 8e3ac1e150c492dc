/*
 * Query naming the one scan to return.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetScanByIdQueryRequest : IRequest<GetScanByIdQueryResponse>
{
    internal string ScanId { get; init; }
}
