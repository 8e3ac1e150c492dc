using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response to the add scan pool operation.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class AddScanPoolRpcResponse : RpcResponse
{
    /// <summary>
    /// The scan pool id that was added.
    /// </summary>
    public string? ScanPoolId { set; get; }
}
