/*
 * Maps the three object-scanned priority keys to their event-bus bindings, each a fanout
 * competing-consumer pairing of a queue and an exchange.
 */
using System.Collections.Generic;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

static class ScanningToRemediationEvents
{
    internal const string ObjectScannedHigh = "ObjectScannedEventHigh";
    internal const string ObjectScannedMedium = "ObjectScannedEventMedium";
    internal const string ObjectScannedLow = "ObjectScannedEventLow";

    /// <summary>
    /// High/medium/low have distinct queue/exchange names.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        [ObjectScannedHigh] = EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_High", "scanning_remediation_high"),
        [ObjectScannedMedium] = EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_Medium", "scanning_remediation_medium"),
        [ObjectScannedLow] = EventBusOptions.ForFanoutCompetingConsumer("object_scanned_queue_Low", "scanning_remediation_low"),
    };

    /// <summary>
    /// Looks up the key with the indexer, so any string other than the three constants throws
    /// KeyNotFoundException.
    /// </summary>
    internal static EventBusOptions GetOptions(string key) => Options[key];
}
