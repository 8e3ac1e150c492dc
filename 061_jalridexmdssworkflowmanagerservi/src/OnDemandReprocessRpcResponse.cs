/*
 * Reply type that adds nothing to RpcResponse; it is marked serializable and excluded from code
 * coverage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class OnDemandReprocessRpcResponse : RpcResponse
{ }
