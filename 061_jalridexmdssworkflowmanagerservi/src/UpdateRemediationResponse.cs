using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The update remediation response.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class UpdateRemediationResponse : RpcResponse;
