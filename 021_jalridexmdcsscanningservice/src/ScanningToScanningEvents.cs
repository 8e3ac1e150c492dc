using jalridex.mdss.eventbus.common;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Event bus keys and options for the events exchanged between scanning modules
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for events")]
internal static class ScanningToScanningEvents
{
    /// <summary>
    /// Fanout exchange, so every scanning module gets each pool refresh.
    /// </summary>
    private const string RefreshScanPoolFanoutExchange = "refresh_scan_pool";

    /// <summary>
    /// Same value as ScanningEvents.GetMultipleScanPools, but it has no entry in Options here.
    /// </summary>
    internal const string GetMultipleScanPools = "GetMultipleScanPoolsEvent";
    /// <summary>
    /// Separate subscribe and publish keys for the same exchange, since each side needs different
    /// options.
    /// </summary>
    internal const string RefreshScanPoolSubscribe = "RefreshScanPoolEventSubscribe";
    internal const string RefreshScanPoolPublish = "RefreshScanPoolEventPublish";

    /// <summary>
    /// The subscriber queue takes the name of the exchange. Both entries use false and null queue
    /// options.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { RefreshScanPoolSubscribe, EventBusOptions.ForFanoutSubscriber(RefreshScanPoolFanoutExchange, RefreshScanPoolFanoutExchange, new FanoutSubscriberQueueOptions(false, null)) },
        { RefreshScanPoolPublish, EventBusOptions.ForFanoutPublisher(RefreshScanPoolFanoutExchange, new FanoutPublisherQueueOptions(false, null)) },
    };

    /// <summary>
    /// Returns the event bus options registered for the given key
    /// </summary>
    internal static EventBusOptions GetOptions(string key)
    {
        // Throws KeyNotFoundException for a key that is not registered, such as
        // GetMultipleScanPools.
        return Options[key];
    }
}
