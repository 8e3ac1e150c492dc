using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response to the add scan instance operation.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class AddScanInstanceRpcResponse : RpcResponse
{
    /// <summary>
    /// The scan instance id that was added.
    /// </summary>
    public string? ScanInstanceId { get; set; }
}
