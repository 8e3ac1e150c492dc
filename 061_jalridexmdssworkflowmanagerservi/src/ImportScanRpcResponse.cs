using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response for import scan
/// </summary>
[Serializable]
internal sealed class ImportScanRpcResponse : RpcResponse
{ }
