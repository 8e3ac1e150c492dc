namespace jalridex.mdss.eventbus.common;

/// <summary>
/// Provides static helper methods for creating EventBusOptions configurations for scan events.
/// </summary>
public static class ScanEvents
{
    private const string ScanExchangeFanout = "scan_fanout";
    private const string CancelFileExchangeFanout = "files_exchange";

    /// <summary>
    /// Gets EventBusOptions for subscribing to scan stopped events via fanout exchange.
    /// </summary>
    /// <param name="baseQueueName">The base queue name, typically the service name.</param>
    /// <returns>EventBusOptions configured for scan stopped event subscription.</returns>
    public static EventBusOptions GetScanStoppedFanoutEventOptions(string baseQueueName)
    {
        // Subscribers get these broadcasts only if the publisher uses this same exchange name. A
        // fanout exchange copies each message to every queue bound to it.
        return EventBusOptions.ForFanoutSubscriber(baseQueueName, ScanExchangeFanout, new FanoutSubscriberQueueOptions(false, null));
    }

    /// <summary>
    /// Gets EventBusOptions for subscribing to cancel file events via fanout exchange.
    /// </summary>
    /// <param name="baseQueueName">The base queue name, typically the service name.</param>
    /// <returns>EventBusOptions configured for cancel file event subscription.</returns>
    public static EventBusOptions GetCancelFileFanoutEventOptions(string baseQueueName)
    {
        // This differs from the scan-stopped options only in the exchange name.
        return EventBusOptions.ForFanoutSubscriber(baseQueueName, CancelFileExchangeFanout, new FanoutSubscriberQueueOptions(false, null));
    }
}
