/*
 * Lists the fanout subscriptions of this service; the list holds one entry, for telemetry
 * reconfiguration, built from the base queue name below.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

/// <summary>Static queue wiring constants and EventBusOptions factory calls; no business logic to test.</summary>
[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class IdentityFanoutQueues
{
    internal const string ReconfigureTelemetryIdentityServiceBaseQueueName =
        "reconfigure_telemetry_identity_service";

    /// <summary>
    /// The collection expression builds a new list on each call.
    /// </summary>
    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
    [
        IdentityServiceEvents.GetReconfigureTelemetryFanoutEventOptions(
            ReconfigureTelemetryIdentityServiceBaseQueueName)
    ];
}
