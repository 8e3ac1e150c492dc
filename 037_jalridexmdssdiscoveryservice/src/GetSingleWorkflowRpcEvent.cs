/*
 * Serializable bus message that requests a single workflow, with the selection criteria carried in
 * a required filter object.
 */
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class GetSingleWorkflowRpcEvent : EventBusInternalMessage
{
    public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
}
