/*
 * Finishes a scan-completed command for the two end states that need extra work. A failure is
 * written together with the caller's pending column updates, removed from the scan cache and
 * reported to the process log. A completion looks up the scan's newest workflow snapshot and may
 * publish an empty-folder deletion event.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed partial class ScanCompletedCommandHandler
{
    /// <summary>
    /// A failed scan gets its failed state written and logged; a completed scan whose workflow
    /// snapshot has an enabled empty-folder remediation asks the storage service to delete them.
    /// </summary>
    private async Task<ScanCompletedCommandResponse> HandleFailedScanAndEmptyFolders(ScanCompletedCommandRequest request,
        Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> updates, Scan scan, ICacheHashService cacheHashService,
        NewStorage storage, TemplateLog? scanTemplateLog, CancellationToken cancellationToken)
    {
        if (request.ScanningState == ScanningState.Failed)
        {
            // The failed discovery state is appended to the caller's pending updates, so all
            // column changes land in one repository update.
            updates = updates.Combine(ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Failed));
            // The in-memory scan is changed too, because ToScanDto below builds the process-log
            // entry from it.
            scan.DiscoveryState = DiscoveryState.Failed;
            await _scanRepository.Update(scan.Id, updates, cancellationToken);
            // The cache entry is dropped after the write, so the next cached read reloads the
            // failed state.
            await _scanCachedProvider.InvalidateEntry(scan.Id, cancellationToken);
            await _processLogService.LogProcessStatus(storage, scan.ToScanDto(), ProcessActionType.Failed, cancellationToken);
            Log.Warning("Scan {ScanId} failed", scan.Id);
        }
        else if (request.ScanningState == ScanningState.Completed)
        {
            // Casts to the concrete provider to reach GetByScanId. When a scan has several
            // snapshots, the one with the latest StartTimestamp wins, and an empty result gives
            // null.
            var snapshot = (await ((ScanWorkflowSnapshotCachedProvider)_scanWorkflowSnapshotCachedProvider).GetByScanId(scan.Id, cancellationToken)).MaxBy(s => s.StartTimestamp);
            // A null snapshot, workflow or remediation list all count as no remediation. Only an
            // enabled DeleteEmptyFolders entry publishes the event.
            if (snapshot?.Workflow?.Remediations?.Any(r => r.Type == RemediationType.DeleteEmptyFolders && r.IsEnabled) == true)
            {
                await _eventBusService.PublishDeleteEmptyFolderEvent(new DeleteEmptyFoldersEvent
                {
                    Scan = scan.ToScanDto(),
                    Storage = storage,
                    ShouldDeleteEntries = true,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }
        }

        // Every path reports success, including scanning states that match neither branch.
        return new ScanCompletedCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
}
