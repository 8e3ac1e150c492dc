/*
 * Loads every snapshot for the scan, narrows the set when KeepLatest is true, and deletes the rest
 * one at a time through the cached provider. An empty list counts as success. The first failed
 * delete stops the loop and returns not-found: earlier deletions stay done, and later snapshots
 * are left untouched.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Deletes a scan's workflow snapshots, optionally keeping the one with the latest start time; when
/// keeping it, snapshots that are still running are not deleted either.
/// </summary>
internal sealed class DeleteScanWorkflowSnapshotCommandHandler : IRequestHandler<DeleteScanWorkflowSnapshotCommandRequest, DeleteScanWorkflowSnapshotCommandResponse>
{
    private readonly IScanWorkflowSnapshotRepository _scanWorkflowSnapshotRepository;
    private readonly IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot> _scanWorkflowSnapshotCachedProvider;

    public DeleteScanWorkflowSnapshotCommandHandler(
        IScanWorkflowSnapshotRepository scanWorkflowSnapshotRepository,
        ICachedProviderFactory cachedProviderFactory)
    {
        _scanWorkflowSnapshotRepository = scanWorkflowSnapshotRepository ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotRepository));
        _scanWorkflowSnapshotCachedProvider = cachedProviderFactory.CreateScanWorkflowSnapshotCachedProvider();
    }

    public async Task<DeleteScanWorkflowSnapshotCommandResponse> Handle(DeleteScanWorkflowSnapshotCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // ToList materialises the result so the Count check and the later MaxBy work on one fixed
        // list instead of the repository sequence.
        var scanWorkflowSnapshots = (await _scanWorkflowSnapshotRepository.GetAllByScanId(request.ScanId, cancellationToken)).ToList();
        if (scanWorkflowSnapshots.Count == 0)
        {
            Log.Information("There is no scan workflow snapshot associated with this scan ID {ScanId} to delete.", request.ScanId);
            return new DeleteScanWorkflowSnapshotCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
            };
        }

        // MaxBy runs again for each element inside Where, so the filter takes quadratic time in
        // the number of snapshots. With start timestamps 100, 300 and 200, the 300 snapshot is
        // kept and the other two are candidates for deletion. On a tie, MaxBy returns the first
        // snapshot with the top timestamp.
        var snapshotsToDelete = request.KeepLatest
            ? scanWorkflowSnapshots.Where(s => s != scanWorkflowSnapshots.MaxBy(b => b.StartTimestamp))
            : scanWorkflowSnapshots;

        // The Where is lazy and is evaluated only as this loop enumerates it.
        foreach (var snapshot in snapshotsToDelete)
        {
            // A stop timestamp of 0 means the snapshot is still open, as set at creation. It is
            // skipped rather than failing the request, unless every snapshot goes with its scan.
            if(request.KeepLatest && snapshot.StopTimestamp == 0)
            {
                Log.Warning("Cannot delete this snapshot wih id: {SnapshotId} because RTP for this scan ID: {ScanId} is running.", snapshot.Id, request.ScanId);
                continue;
            }

            // Deletion goes through the cached provider, not the repository that listed the
            // snapshots. A false return is reported as not found.
            var deleted = await _scanWorkflowSnapshotCachedProvider.ExecuteDeleteCommand(snapshot.Id, cancellationToken);
            if (!deleted)
            {
                Log.Error("Failed to delete scan workflow snapshot with ID {ScanWorkflowSnapshotId}", snapshot.Id);
                return new DeleteScanWorkflowSnapshotCommandResponse
                {
                    Result = HandlerResponse.ResultType.ResultFailedNotFound,
                    ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_SNAPSHOT_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the workflow. It could not be found."
                };
            }
        }

        // Success is returned even if some snapshots were skipped as running.
        return new DeleteScanWorkflowSnapshotCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
        };
    }
}
