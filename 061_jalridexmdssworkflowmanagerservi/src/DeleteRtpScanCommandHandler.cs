/*
 * Removes or resets a real-time process scan. Handle looks up the scan and returns Invalid if it
 * is absent. Otherwise it runs Execute and then writes an audit entry recording Deleted for a
 * forced delete or Cleaned for anything else. Execute first removes workflow snapshots and
 * schedules a cleanup job over the event bus. It then either deletes the scan record or resets its
 * RTP state, depending on ForceDelete.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.eventbus.common;
using MediatR;

namespace jalridex.mdss.workflowmanager.service
{
    internal partial class DeleteRtpScanCommandHandler : IRequestHandler<DeleteRtpScanCommandRequest, DeleteScanCommandResponse>
    {
        private IScanLogService _scanLogService;
        private readonly IScanRepository _scanRepository;
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;

        public DeleteRtpScanCommandHandler(IScanRepository scanRepository, IScanLogService scanLogService, IMediator mediator, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
        {
            _scanLogService = scanLogService;
            _scanRepository = scanRepository;
            _mediator = mediator;
            _eventBusService = eventBusService;
            _eventBusTenantProvider = eventBusTenantProvider;
        }

        public async Task<DeleteScanCommandResponse> Handle(DeleteRtpScanCommandRequest request, CancellationToken cancellationToken)
        {
            var scan = await _scanRepository.GetById(request.ScanId, cancellationToken);
            if (scan == null)
            {
                return new DeleteScanCommandResponse()
                {
                    Result = HandlerResponse.ResultType.Invalid,
                    ResponseMessage = "We were unable to retrieve the Scan. It could not be found.",
                    ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND",
                };
            }

            var executeResponse = await Execute(scan, request.RtpDeleteHandling, cancellationToken);

            // A null RtpDeleteHandling counts as not forced, so it is logged as Cleaned. Logging
            // runs only after Execute returns, so an exception during removal skips the audit
            // entry.
            if (request.RtpDeleteHandling?.ForceDelete == true)
            {
                await _scanLogService.LogRtpAction(scan, null, RtpScanLog.RtpScanAction.Deleted, request.UserInfo, request.Storage, AuditLogLevel.Medium, cancellationToken);
            }
            else
            {
                await _scanLogService.LogRtpAction(scan, null, RtpScanLog.RtpScanAction.Cleaned, request.UserInfo, request.Storage, AuditLogLevel.Medium, cancellationToken);
            }

            return executeResponse;
        }

        private async Task<DeleteScanCommandResponse> Execute(Scan scan, DeleteHandling? rtpDeleteHandling, CancellationToken cancellationToken)
        {
            // The snapshots reference the scan, so they go first. CancellationToken.None lets
            // cleanup finish, so a cancellation cannot leave snapshots or jobs behind.
            await RemoveScanDependencies(scan, rtpDeleteHandling, CancellationToken.None);

            // Only an explicit ForceDelete of true deletes the record; null handling or false
            // keeps the scan and resets its state instead.
            if (rtpDeleteHandling?.ForceDelete == true)
            {
                await _scanRepository.Delete(scan.Id, cancellationToken);
            }
            else
            {
                await ResetRtpState(scan, rtpDeleteHandling, cancellationToken);
            }

            // Success is returned whenever the steps above complete without throwing; their
            // results are not inspected.
            return new DeleteScanCommandResponse() { Result = HandlerResponse.ResultType.Success, ResponseMessage = "Successful request", ResponseKey = "REST_API_MSG_SUCCESS" };
        }

        private async Task RemoveScanDependencies(Scan scan, DeleteHandling? rtpDeleteHandling, CancellationToken cancellationToken)
        {
            // KeepLatest is true unless the delete is forced, so a clean asks to keep the most
            // recent snapshot, while a forced delete sends KeepLatest false.
            await _mediator.Send(new DeleteScanWorkflowSnapshotCommandRequest
            {
                ScanId = scan.Id,
                KeepLatest = rtpDeleteHandling?.ForceDelete != true
            }, cancellationToken);

            // The job payload mirrors the handling options: ForceDelete falls back to false, and
            // RetentionDateTime stays null when no handling was given.
            var cleanupJobPayload = new ScanCleanupJobPayload
            {
                ScanId = scan.Id,
                ForceDelete = rtpDeleteHandling?.ForceDelete ?? false,
                RetentionDateTime = rtpDeleteHandling?.RetentionDateTime,
                ScanType = ScanType.RealTimeScan,
            };

            await CleanupJobsHelper.ScheduleScanCleanupJob(_eventBusService, _eventBusTenantProvider, cleanupJobPayload, CancellationToken.None);
        }
    }
}
