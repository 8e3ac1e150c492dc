/*
 * Maps scan and workflow event names to direct bindings spread over three exchanges, read by key
 * through GetOptions.
 */
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;

namespace jalridex.mdss.storages;

public static class ScanEvents
{
    private const string ScanExchange = "scan";
    private const string WorkflowExchange = "workflow";
    private const string ScheduledScanExchange = "scheduled_scan";

    /// <summary>
    /// nameof ties these two keys to the message class names, so renaming a class changes its key
    /// too; the other two keys are literals.
    /// </summary>
    public const string CreateRtpScan = nameof(CreateRtpScanEvent);
    public const string GetSingleWorkflow = nameof(GetSingleWorkflowEvent);
    public const string DeleteScheduledScan = "DeleteScheduledScanEvent";
    public const string GetScheduledScanQueryDb = "GetScheduledScanQueryDbEvent";

    /// <summary>
    /// Each key gets its own queue, and the exchanges are private constants, so bindings can only
    /// be read through GetOptions.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        [CreateRtpScan] = GetDirectEventBusOptions("create_rtp_scan_queue", ScanExchange, "create_rtp_scan"),
        [GetSingleWorkflow] = GetDirectEventBusOptions("get_workflow_queue", WorkflowExchange, "get_workflow"),
        [DeleteScheduledScan] = GetDirectEventBusOptions("delete_scan_schedule_queue", ScheduledScanExchange, "delete_scheduled_scan"),
        [GetScheduledScanQueryDb] = GetDirectEventBusOptions("get_scan_schedule_query_queue", WorkflowExchange, "get_scan_schedule"),
    };

    /// <summary>
    /// Unknown keys throw KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }

    /// <summary>
    /// Builds a direct binding with a fresh default QueueOptions on each call.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey, new QueueOptions(), null);
    }
}
