/*
 * Holds the event-bus settings for the GetMultipleScanPools request, sent through the direct
 * "scan_pool" exchange with a 20-second RPC timeout.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for events")]
internal static class WorkflowManagerToScanningEvents
{
    internal const string GetMultipleScanPools = "GetMultipleScanPoolsEvent";

    private const string ScanPoolExchange = "scan_pool";
    private static readonly TimeSpan GetMultipleScanPoolsRpcTimeout = TimeSpan.FromSeconds(20);
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetMultipleScanPools, GetDirectEventBusOptions("get_scan_pools_queue", ScanPoolExchange, "get_scan_pools", GetMultipleScanPoolsRpcTimeout) }
    };

    /// <summary>
    /// Throws KeyNotFoundException for any key other than GetMultipleScanPools.
    /// </summary>
    internal static EventBusOptions GetOptions(string key) => Options[key];

    /// <summary>
    /// Every entry uses the "direct" exchange type with default QueueOptions.
    /// </summary>
    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey, TimeSpan rpcTimeout)
        => new(queueName, exchange, "direct", routingKey, new QueueOptions(), rpcTimeout);
}
