/*
 * Query for the active state of one scan; ActiveFileId optionally names the file to show.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetActiveScanQueryRequest : IRequest<GetActiveScanQueryResponse>
{
    internal string ScanId { get; init; }
    internal string ActiveFileId { get; init; }
}
