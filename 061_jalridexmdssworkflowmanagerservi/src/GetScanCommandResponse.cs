/*
 * Query result holding the matched scans and a total count, both set by the handler.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanCommandResponse : HandlerResponse
{
    public long TotalCount { get; internal set; }

    internal IEnumerable<ScanDto>? Scans { get; init; }
}
