using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response for update scan background operation
/// </summary>
internal sealed class UpdateScanRpcResponse : RpcResponse;
