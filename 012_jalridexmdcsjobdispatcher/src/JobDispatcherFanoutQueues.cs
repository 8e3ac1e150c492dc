/*
 * Builds the Job Dispatcher's event bus subscription to the reconfigure-to-telemetry fan-out from
 * a single base queue name.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Job Dispatcher subscription to the on-prem reconfigure → telemetry-report fan-out queues.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
internal static class JobDispatcherFanoutQueues
{
	/// <summary>
	/// Given to DiscoveryEvents as the base queue name for the fan-out options.
	/// </summary>
	internal const string ReconfigureTelemetryJobdispatcherBaseQueueName = "reconfigure_telemetry_jobdispatcher";

	/// <summary>
	/// Returns a new one-element list on each call.
	/// </summary>
	internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
		[DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryJobdispatcherBaseQueueName)];
}
