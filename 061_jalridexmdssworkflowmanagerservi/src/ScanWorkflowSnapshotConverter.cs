/*
 * Moves a scan workflow snapshot from its stored entity into a cache object, and from that cache
 * object into the transport object. The cache form takes the entity's snapshot parts under shorter
 * names without the Snapshot suffix. The transport form reuses the cache names one to one. The
 * path runs in one direction only: entity to cache to transport, with no conversion back.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// This class is used to convert ScanWorkflowSnapshot to ScanWorkflowSnapshotCacheDto
    /// </summary>
    internal static class ScanWorkflowSnapshotConverter
    {

        /// <summary>
        /// Convert ScanWorkflowSnapshot to ScanWorkflowSnapshotCacheDto
        /// </summary>
        /// <param name="scanWorkflowSnapshot"></param>
        /// <returns></returns>
        public static ScanWorkflowSnapshotCacheDto ConvertToCache(this ScanWorkflowSnapshot scanWorkflowSnapshot)
        {
            // Each snapshot part is assigned under its shorter cache name, including the workflow
            // statistics id and the real-time start date, which keep their names.
            return new ScanWorkflowSnapshotCacheDto
            {
                Id = scanWorkflowSnapshot.Id,
                ScanId = scanWorkflowSnapshot.ScanId,
                Workflow = scanWorkflowSnapshot.WorkflowSnapshot,
                StartTimestamp = scanWorkflowSnapshot.StartTimestamp,
                StopTimestamp = scanWorkflowSnapshot.StopTimestamp,
                ScanPool = scanWorkflowSnapshot.ScanPoolSnapshot,
                FailOverScanPool = scanWorkflowSnapshot.FailOverScanPoolSnapshot,
                ScanInstances = scanWorkflowSnapshot.ScanInstancesSnapshot,
                FailOverScanInstances = scanWorkflowSnapshot.FailOverScanInstancesSnapshot,
                Storage = scanWorkflowSnapshot.StorageSnapshot,
                Account = scanWorkflowSnapshot.AccountSnapshot,
                WorkflowStatistics = scanWorkflowSnapshot.WorkflowStatisticsSnapshot,
                WorkflowStatisticsId = scanWorkflowSnapshot.WorkflowStatisticsId,
                RealTimeStartDate = scanWorkflowSnapshot.RealTimeStartDate
            };
        }

        public static ScanWorkflowSnapshotDto ConvertToDto(this ScanWorkflowSnapshotCacheDto scanWorkflowSnapshot)
        {
            // The workflow statistics id is not carried into the transport object. Every other
            // cached field, from the workflow and pools to the instances, storage, account,
            // statistics and real-time start date, is copied.
            return new ScanWorkflowSnapshotDto
            {
                Id = scanWorkflowSnapshot.Id,
                ScanId = scanWorkflowSnapshot.ScanId,
                Workflow = scanWorkflowSnapshot.Workflow,
                StartTimestamp = scanWorkflowSnapshot.StartTimestamp,
                StopTimestamp = scanWorkflowSnapshot.StopTimestamp,
                ScanPool = scanWorkflowSnapshot.ScanPool,
                FailOverScanPool = scanWorkflowSnapshot.FailOverScanPool,
                ScanInstances = scanWorkflowSnapshot.ScanInstances,
                FailOverScanInstances = scanWorkflowSnapshot.FailOverScanInstances,
                Storage = scanWorkflowSnapshot.Storage,
                Account = scanWorkflowSnapshot.Account,
                WorkflowStatistics = scanWorkflowSnapshot.WorkflowStatistics,
                RealTimeStartDate = scanWorkflowSnapshot.RealTimeStartDate
            };
        }
    }
}
