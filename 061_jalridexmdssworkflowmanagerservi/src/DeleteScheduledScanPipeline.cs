/*
 * Deletes scheduled scans in two stages: it sends a DeleteScheduledScanCommandRequest through
 * MediatR to remove them from the database, and if that succeeds it publishes a
 * RemoveScansFromSchedulerEvent tagged with the current event-bus tenant. A database failure is
 * returned to the caller unchanged, while a scheduler failure is only logged and the pipeline
 * still reports Ok.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service
{
    internal sealed class DeleteScheduledScanPipeline(IMediator mediator, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider) : IDeleteScheduledScanPipeline
    {
        private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));

        private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

        public async Task<DeleteScheduledScanPipelineResponse> Handle(DeleteScheduledScanPipelineRequest request,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            DeleteScheduledScanCommandResponse deleteResponse = await _mediator.Send(
                new DeleteScheduledScanCommandRequest
                {
                    ScheduledScanIds = request.ScheduledScanIds
                }, cancellationToken);
            
            // Any non-Ok result is copied into the pipeline response with its key and message, and
            // no scheduler event is published.
            if (deleteResponse.Result != HandlerResponse.ResultType.Ok)
            {
                return new DeleteScheduledScanPipelineResponse
                {
                    Result = deleteResponse.Result,
                    ResponseKey = deleteResponse.ResponseKey,
                    ResponseMessage = deleteResponse.ResponseMessage
                };
            }

            // Materialised once so the event payload and the warning message enumerate the same
            // list.
            var scheduledScanIds = request.ScheduledScanIds.ToList();

            var removeToSchedulerResponse = await _eventBusService.PublishRemoveScansFromSchedulerEvent(
                new RemoveScansFromSchedulerEvent
                {
                    ScanScheduleIds = scheduledScanIds,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

            // This failure is not passed to the caller; the pipeline still returns Ok because the
            // database delete has already happened.
            if (removeToSchedulerResponse.Result != RpcResponse.ResultType.Ok)
            {
                Log.Warning("Scheduled scans {ScheduledScanIds} were deleted from DB but could not be removed from the scheduler. They will be auto-cleaned on next fire.", string.Join(", ", scheduledScanIds));
            }

            return new DeleteScheduledScanPipelineResponse { Result = HandlerResponse.ResultType.Ok };
        }
    }
}
