/*
 * Builds the event announcing that an object is ready for scanning, taking the primary and
 * failover scan pool ids from the snapshot's workflow.
 */
using System.Collections.Generic;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal static class EventsCreateHelper
{
    /// <summary>
    /// Every event built here starts with RetryCount 0 and IsUsingFailOverPool false, with the
    /// failover pool id copied alongside the primary one.
    /// </summary>
    internal static ObjectReadyForScanEvent Create(string objectId, ObjectType objectType, DownloadObjectInformation downloadObjectInformation, ScanWorkflowSnapshotDto scanWorkflowSnapshotDto, IEnumerable<string> passwords, MessagePriority messagePriority, string tenantId)
    {
        return new ObjectReadyForScanEvent
        {
            ObjectId = objectId,
            DownloadObjectInformation = downloadObjectInformation,
            ScanPoolId = scanWorkflowSnapshotDto.Workflow.ScanPoolId,
            RetryCount = 0,
            FailOverScanPoolId = scanWorkflowSnapshotDto.Workflow.FailOverScanPoolId,
            IsUsingFailOverPool = false,
            Passwords = passwords,
            MessagePriority = messagePriority,
            ObjectType = objectType,
            TenantId = tenantId
        };
    }
}
