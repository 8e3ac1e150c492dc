using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response for backchecking a scan instance.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal class WorkflowValidationScanInstanceRpcResponse : RpcResponse
{
    /// <summary>
    /// Backcheck response
    /// </summary>
    public string ScanInstanceResponse { get; init; } = null!;
}
