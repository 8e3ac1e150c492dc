/*
 * Gathers the workflow manager's fanout bus options into two lists. GetSubscriberOptions returns
 * the telemetry reconfiguration subscriber and the ScanInstanceUpdated competing consumer, and
 * GetPublisherOptions returns the scan completed publisher. Each call builds a new list from
 * WorkflowManagerEvents.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// Fan-out messaging contracts (publisher + subscriber queue specs). Keep queue names stable for broker wiring.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Static queue wiring constants and EventBusOptions factory calls; no business logic to test.")]
    internal static class WorkflowManagerFanoutQueues
    {
        internal const string ReconfigureTelemetryWorkflowmanagerBaseQueueName = "reconfigure_telemetry_workflowmanager";

        /// <summary>
        /// Holds the same literal as the ScanInstanceUpdated queue name in
        /// WorkflowManagerEvents.Options; keep the two equal.
        /// </summary>
        internal const string ScanInstanceUpdatedQueueName = "scan_instance_updated_workflowmanager_queue";

        internal static IReadOnlyList<EventBusOptions> GetSubscriberOptions() =>
        [
            WorkflowManagerEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryWorkflowmanagerBaseQueueName),
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ScanInstanceUpdated)
        ];

        internal static IReadOnlyList<EventBusOptions> GetPublisherOptions() =>
        [
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ScanCompletedFanout)
        ];
    }
}
