using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response class for deleting a scan.
/// </summary>
[Serializable]
internal sealed class DeleteScanRpcResponse : RpcResponse
{ }
