using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The get single scan instance rpc response class.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class GetSingleScanInstanceRpcResponse : RpcResponse
{
    /// <summary>
    /// The retrieved scan instance.
    /// </summary>
    public ScanInstanceDto? ScanInstance { get; set; }
}
