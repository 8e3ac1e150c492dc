/*
 * Input for the engine query: the instance to call, the scanned file whose stored results fill
 * gaps, and an optional cookie.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning
{
    public sealed class GetEnginesFromScanInstanceQueryRequest : IRequest<GetEnginesFromScanInstanceQueryResponse>
    {
        public required ScanInstanceDto ScanInstance { get; init; }
        public required FileDto File { get; init; }
        public string? SessionCookie { get; init; }
    }
}
