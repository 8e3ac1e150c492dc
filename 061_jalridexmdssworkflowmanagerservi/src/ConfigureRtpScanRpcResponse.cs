using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response class for configure realtime protection
/// </summary>
[Serializable]
internal sealed class ConfigureRtpScanRpcResponse : RpcResponse
{
    /// <summary>
    /// The scan ID that was configured to be monitored.
    /// </summary>
    public string? ScanId { get; set; }
}
