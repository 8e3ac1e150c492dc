/*
 * Lists the event-bus bindings the remediations service subscribes to and publishes on.
 * Subscriptions cover three fanout events, each given its own base queue name, plus the three
 * priority levels of object-scanned events. Publishing uses one fanout competing-consumer binding
 * for post-processed files.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.remediations.service;

using jalridex.mdss.eventbus.common;

[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
static class RemediationsCentralFanoutQueues
{
    /// <summary>
    /// These are the base queue names passed to the fanout option factories below; changing one
    /// changes the queue this service binds to for that event.
    /// </summary>
    internal const string StopRemediationsBaseQueueName = "stop_remediations";
    internal const string CancelFileRemediationsBaseQueueName = "cancel_file_remediations";
    internal const string ReconfigureTelemetryRemediationBaseQueueName = "reconfigure_telemetry_remediation";

    /// <summary>Fanout dispatcher bindings for <c>remediations.service</c> with explicit queue names.</summary>
    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
    [
        ScanEvents.GetScanStoppedFanoutEventOptions(StopRemediationsBaseQueueName),
        ScanEvents.GetCancelFileFanoutEventOptions(CancelFileRemediationsBaseQueueName),
        RemediationsEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryRemediationBaseQueueName),
        ScanningToRemediationEvents.GetOptions(ScanningToRemediationEvents.ObjectScannedHigh),
        ScanningToRemediationEvents.GetOptions(ScanningToRemediationEvents.ObjectScannedMedium),
        ScanningToRemediationEvents.GetOptions(ScanningToRemediationEvents.ObjectScannedLow),
    ];

    /// <summary>
    /// The queue name comes first and the exchange name second, matching the argument order used in
    /// ScanningToRemediationEvents.
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetPublisherOptions() =>
    [
        EventBusOptions.ForFanoutCompetingConsumer("file_post_processed_queue", "file_post_processed_exchange"),
    ];
}
