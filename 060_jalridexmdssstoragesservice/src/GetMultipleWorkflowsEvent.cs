/*
 * Event-bus message asking for several workflows; its filter is required and must be set when the
 * event is created.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class GetMultipleWorkflowsEvent : EventBusInternalMessage
{
    public required MultipleWorkflowsFilter MultipleWorkflowsFilter { get; set; }
}
