using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response class for start scan operation
/// </summary>
[Serializable]
internal sealed class StartScanRpcResponse : RpcResponse
{
    /// <summary>
    /// The Scan ID that was created.
    /// </summary>
    public string? ScanId { get; set; }
}
