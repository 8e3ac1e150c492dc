/*
 * Lists the fanout settings the scanning module subscribes to and publishes on. It combines base
 * queue names defined here with settings from ScanEvents, Events, ScanningEvents and
 * ScanningToScanningEvents. Each call to either method returns a newly built list.
 */
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Fanout queues the scanning module subscribes and publishes to
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class ScanningFanoutQueues
{
    /// <summary>
    /// Base names handed to the stop, cancel-file and reconfigure fanout option builders; those
    /// builders decide what is derived from them.
    /// </summary>
    internal const string StopScanningBaseQueueName = "stop_scanning";
    internal const string CancelFileScanningBaseQueueName = "cancel_file_scanning";
    internal const string ReconfigureTelemetryScanningBaseQueueName = "reconfigure_telemetry_scanning";
    internal const string ReconfigureEventBusScanningBaseQueueName = "reconfigure_eventbus_scanning";
    /// <summary>
    /// These strings match the ObjectReadyForScan entries in ScanningEvents and the output of its
    /// GetObjectReadyForScanOptions, and must be changed together with them.
    /// </summary>
    internal const string ObjectReadyForScanQueueHigh = "object_ready_for_scan_queue_High";
    internal const string ObjectReadyForScanQueueMedium = "object_ready_for_scan_queue_Medium";
    internal const string ObjectReadyForScanQueueLow = "object_ready_for_scan_queue_Low";

    /// <summary>
    /// Options of the queues the scanning module subscribes to
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions()
    {
        // The three ready-for-scan queues appear in both lists, so the module consumes the same
        // priority queues it publishes to. Refresh scan pool uses the subscribe key here and the
        // publish key in the publisher list.
        return
        [
            ScanEvents.GetScanStoppedFanoutEventOptions(StopScanningBaseQueueName),
            ScanEvents.GetCancelFileFanoutEventOptions(CancelFileScanningBaseQueueName),
            Events.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryScanningBaseQueueName),
            Events.GetReconfigureEventBusFanoutEventOptions(ReconfigureEventBusScanningBaseQueueName),
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueHigh, "scanning_high"),
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueMedium, "scanning_medium"),
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueLow, "scanning_low"),
            ScanningToScanningEvents.GetOptions(ScanningToScanningEvents.RefreshScanPoolSubscribe),
        ];
    }

    /// <summary>
    /// Options of the queues the scanning module publishes to
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetPublisherOptions()
    {
        // The object scanned pairs are written out literally and equal what
        // ScanningEvents.GetObjectScannedOptions returns for High, Medium and Low.
        return
        [
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueHigh, "scanning_high"),
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueMedium, "scanning_medium"),
            EventBusOptions.ForFanoutCompetingConsumer(ObjectReadyForScanQueueLow, "scanning_low"),
            EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_High", "scanning_remediation_high"),
            EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_Medium", "scanning_remediation_medium"),
            EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_Low", "scanning_remediation_low"),
            EventBusOptions.ForFanoutCompetingConsumer("file_post_processed_queue", "file_post_processed_exchange"),
            ScanningEvents.GetOptions(ScanningEvents.ScanInstanceUpdated),
            ScanningToScanningEvents.GetOptions(ScanningToScanningEvents.RefreshScanPoolPublish),
        ];
    }
}
