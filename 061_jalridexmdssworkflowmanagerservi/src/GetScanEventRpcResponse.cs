using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response for the <see cref="GetScanEvent"/> RPC response
/// </summary>
public class GetScanEventRpcResponse : RpcResponse
{
    /// <summary>
    /// Get scan response
    /// </summary>
    public IEnumerable<ScanDto>? Scans { get; init; }

    /// <summary>
    /// Amount of scan data to be retrieved
    /// </summary>
    public long TotalCount { get; init; }
}
