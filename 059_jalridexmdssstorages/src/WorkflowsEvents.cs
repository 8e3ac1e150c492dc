/*
 * Maps workflow event names to event bus options. GetOptions does a plain dictionary lookup, so it
 * throws KeyNotFoundException for any name other than GetMultipleWorkflow. That single entry binds
 * "get_workflows_queue" to the "workflow" exchange with routing key "get_workflows" and default
 * QueueOptions.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public static class WorkflowsEvents
{
    public const string GetMultipleWorkflow = "GetMultipleWorkflowEvent";
    private const string WorkflowExchange = "workflow";

    public static EventBusOptions GetOptions(string key) => Options[key];

    // Default (durable) options, as the workflow manager and ScanEvents declare the "workflow" exchange.
    public static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey) =>
        new(queueName, exchange, "direct",
            routingKey, new QueueOptions());

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetMultipleWorkflow, GetDirectEventBusOptions("get_workflows_queue", "workflow", "get_workflows") }
    };
}
