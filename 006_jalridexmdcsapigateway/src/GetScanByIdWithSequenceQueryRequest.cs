/*
 * Query for one scan by id, with a data-layer ScanSequenceFilter that selects which sequence is
 * returned.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetScanByIdWithSequenceQueryRequest : IRequest<GetScanByIdWithSequenceQueryResponse>
{
    internal string ScanId { get; init; }
    internal ScanSequenceFilter ScanSequenceFilter { get; init; }
}
