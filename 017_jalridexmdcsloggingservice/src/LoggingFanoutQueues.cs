/*
 * Lists the event bus subscriptions the logging service opens: a single reconfigure-telemetry
 * fan-out subscription, whose options are built from the base queue name below.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Eventbus subscription options for the Logging service fan-out.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class LoggingFanoutQueues
{
    /// <summary>
    /// Base name passed to the fan-out options factory.
    /// </summary>
    internal const string ReconfigureTelemetryLoggingBaseQueueName = "reconfigure_telemetry_logging";

    internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions()
    {
        return
        [
            Events.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryLoggingBaseQueueName)
        ];
    }
}
