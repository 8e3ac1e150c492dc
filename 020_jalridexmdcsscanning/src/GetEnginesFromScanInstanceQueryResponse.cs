/*
 * Carries the engine list; on failure it holds the fallback built from stored results, which may
 * be null.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning
{
    public sealed class GetEnginesFromScanInstanceQueryResponse : HandlerResponse
    {
        public required IEnumerable<CoreEngine> CoreEngines { get; init; }
    }
}
