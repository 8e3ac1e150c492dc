/*
 * Log retrieval reply holding a sequence of SerilogLogDto entries and a long total count, which is
 * stored apart from the entries and not derived from them here.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class RetrieveLogsRpcResponse : RpcResponse
{
    public IEnumerable<SerilogLogDto> Entries { get; set; }

    public long TotalCount { get; set; }
}
