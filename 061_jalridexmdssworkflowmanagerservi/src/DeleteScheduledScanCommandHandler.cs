/*
 * Deletes a set of scheduled scans by ID in one repository call and maps the returned boolean to a
 * response. True gives Result Ok, and false gives Error with a delete-failure key and message.
 * Cancellation is checked before the repository is called.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

internal class DeleteScheduledScanCommandHandler : IRequestHandler<
    DeleteScheduledScanCommandRequest, DeleteScheduledScanCommandResponse>
{
    private readonly IScheduledScanRepository _scheduledScanRepository;

    public DeleteScheduledScanCommandHandler(IScheduledScanRepository scheduledScanRepository)
    {
        _scheduledScanRepository = scheduledScanRepository ?? throw new System.ArgumentNullException(nameof(scheduledScanRepository));
    }

    public async Task<DeleteScheduledScanCommandResponse> Handle(DeleteScheduledScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The IDs go to the repository unchanged, including when the list is empty.
        return await _scheduledScanRepository.DeleteScanSchedules(request.ScheduledScanIds, cancellationToken)
            ? new DeleteScheduledScanCommandResponse { Result = mdcs.common.HandlerResponse.ResultType.Ok }
            : new DeleteScheduledScanCommandResponse
            {
                Result = mdcs.common.HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UNABLE_TO_DELETE_SCHEDULED_SCAN",
                ResponseMessage = "We were unable to delete the scheduled scan"
            };
    }
}
