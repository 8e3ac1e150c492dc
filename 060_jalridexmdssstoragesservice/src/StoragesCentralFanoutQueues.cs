/*
 * Lists the event-bus subscriptions this service sets up for fanout: a single entry, built by
 * StoragesEvents from the reconfigure_telemetry_storage base queue name.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Multi-subscriber fanout wiring for storages service.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class StoragesCentralFanoutQueues
{
    internal const string ReconfigureTelemetryStorageBaseQueueName = "reconfigure_telemetry_storage";

    /// <summary>
    /// Each call builds a new read-only list with one options entry.
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
    [
        StoragesEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryStorageBaseQueueName)
    ];
}
