/*
 * Handles a MediatR request to delete a scan. It loads the scan by id and returns NotFound if it
 * is missing; otherwise it runs Execute and records the outcome through the scan log service.
 * Execute sends a snapshot-deletion command through the mediator and then deletes the scan row.
 * Only after a successful delete does it drop the cached ScanDto and schedule a forced cleanup job
 * on the event bus. The storage passed in the request is echoed back only on success, so the log
 * entry receives it only then.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal class DeleteScanCommandHandler : IRequestHandler<DeleteScanCommandRequest, DeleteScanCommandResponse>
{
    private readonly IScanRepository _scanRepository;
    private readonly IMediator _mediator;
    private readonly ICachedProvider<ScanDto> _scanCachedProvider;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IScanLogService _scanLogService;

    public DeleteScanCommandHandler(IScanRepository scanRepository, IScanLogService scanLogService, IMediator mediator,
        ICachedProvider<ScanDto> scanCachedProvider, IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        // Every dependency is required; a null argument throws ArgumentNullException naming it.
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _scanLogService = scanLogService ?? throw new ArgumentNullException(nameof(scanLogService));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _scanCachedProvider = scanCachedProvider ?? throw new ArgumentNullException(nameof(scanCachedProvider));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<DeleteScanCommandResponse> Handle(DeleteScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Scan? scan = await _scanRepository.GetById(request.ScanId, cancellationToken);

        // A missing scan returns before any logging, so no delete action is recorded for an
        // unknown id.
        if (scan == null)
        {
            return new DeleteScanCommandResponse
            {
                ResponseMessage = "We were unable to retrieve the Scan. It could not be found.", Result = HandlerResponse.ResultType.NotFound, ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND"
            };
        }

        DeleteScanCommandResponse executeResponse = await Execute(scan, request.Storage, request, cancellationToken);
        // This is logged for both success and failure results, but if Execute throws, this call is
        // skipped. executeResponse.Storage is null on failure, so the log gets storage only for a
        // completed delete.
        await _scanLogService.LogAction(scan, ScanLogAction.Delete, executeResponse, request.UserInfo, null, executeResponse.Storage, cancellationToken);

        return executeResponse;
    }

    /// <summary>
    /// The snapshots reference the scan, so they are deleted first. When the repository then
    /// reports no deletion, the cache and cleanup job are left untouched.
    /// </summary>
    private async Task<DeleteScanCommandResponse> Execute(Scan scan, StorageDto storage, DeleteScanCommandRequest request, CancellationToken cancellationToken)
    {
        // KeepLatest = false asks for no snapshot to be kept. This runs before the repository
        // delete and is not undone if that delete then reports failure.
        await _mediator.Send(new DeleteScanWorkflowSnapshotCommandRequest { ScanId = scan.Id, KeepLatest = false }, cancellationToken);
        bool deleteScanSuccess = await _scanRepository.Delete(scan.Id, cancellationToken);

        if (!deleteScanSuccess)
        {
            return new DeleteScanCommandResponse
            {
                ResponseMessage = "An error occurred",
                Result = HandlerResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        await _scanCachedProvider.InvalidateEntry(scan.Id, cancellationToken);

        // ForceDelete is set. RetentionDateTime is null when the request has no
        // OnDemandDeleteHandling, and ScanType is left at its default value.
        var cleanupJobPayload = new ScanCleanupJobPayload
        {
            ScanId = scan.Id, ForceDelete = true, RetentionDateTime = request.OnDemandDeleteHandling?.RetentionDateTime, ScanType = default
        };

        await CleanupJobsHelper.ScheduleScanCleanupJob(_eventBusService, _eventBusTenantProvider, cleanupJobPayload, cancellationToken);

        return new DeleteScanCommandResponse
        {
            ResponseMessage = "Successful request", ResponseKey = "REST_API_MSG_SUCCESS", Result = HandlerResponse.ResultType.Success, Storage = storage
        };
    }
}
