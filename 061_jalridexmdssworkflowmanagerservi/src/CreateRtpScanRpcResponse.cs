using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response for creating an RTP scan.
/// </summary>
[Serializable]
internal sealed class CreateRtpScanRpcResponse : RpcResponse
{
    /// <summary>
    /// Scan ID that was created for this realtime scan
    /// </summary>
    public string? ScanId { get; set; }
}
