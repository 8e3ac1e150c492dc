using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response for deleting a remediation.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class DeleteRemediationResponse : RpcResponse;
