/*
 * Reads scheduled scans from the repository in one of two modes, chosen by QueryToCall, and
 * returns them as DTOs. GetByEventFilter returns every stored schedule when no filter is given,
 * and the filtered set otherwise. GetById looks up a single schedule, reporting missing input as
 * Error and a missing record as NotFound. Any other QueryToCall value throws ArgumentException.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class GetScheduledScanQueryDbCommandHandler : IRequestHandler<
    GetScheduledScanQueryDbCommandRequest, GetScheduledScanQueryDbCommandResponse>
{
    private readonly IScheduledScanRepository _scheduledScanRepository;

    public GetScheduledScanQueryDbCommandHandler(IScheduledScanRepository scheduledScanRepository)
    {
        _scheduledScanRepository = scheduledScanRepository ?? throw new System.ArgumentNullException(nameof(scheduledScanRepository));
    }

    public async Task<GetScheduledScanQueryDbCommandResponse> Handle(GetScheduledScanQueryDbCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // filter by eventFilter
        if (request.QueryToCall == GetScheduledScanQueryToCall.GetByEventFilter)
        {
            // A null filter falls back to a predicate that matches every schedule.
            var scheduledScans = request.GetScheduledScanEvent == null
                ? await _scheduledScanRepository.GetAllByFilter(_ => true, cancellationToken)
                : await _scheduledScanRepository.GetByEventFilter(request.GetScheduledScanEvent, cancellationToken);

            // Select is deferred, so ConvertToDto runs when the caller enumerates ScheduledScans,
            // not here. Result is not set on this path and keeps its default.
            var scheduledScansDto = scheduledScans.Select(t =>
            {
                var scheduleScanDto = ScanScheduleConverter.ConvertToDto(t);
                return scheduleScanDto;
            });

            return new GetScheduledScanQueryDbCommandResponse
            {
                ScheduledScans = scheduledScansDto
            };
        }

        if (request.QueryToCall != GetScheduledScanQueryToCall.GetById)
            throw new System.ArgumentException("QueryToCall invalid");

        // filter by Id
        if (request.GetScheduledScanEvent is null 
            || request.GetScheduledScanEvent.ScheduledScanId is null 
            || !request.GetScheduledScanEvent.ScheduledScanId.Any())
            return CreateErrorResponse(
                "REST_API_MSG_AN_ERROR_OCCURRED",
                "An error occurred");
        
        // Only the first ID in ScheduledScanId is used and any further IDs are ignored; the check
        // above guarantees there is at least one.
        var scheduledScan = await _scheduledScanRepository.GetById(request.GetScheduledScanEvent.ScheduledScanId.First(), cancellationToken);
        
        if (scheduledScan == null)
            return CreateNotFoundResponse(
                "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND",
                "We were unable to retrieve the Scan. It could not be found.");
        
        var scheduledScanDto = ScanScheduleConverter.ConvertToDto(scheduledScan);

        // Result is left at its default here as well.
        return new GetScheduledScanQueryDbCommandResponse
        {
            ScheduledScans = [scheduledScanDto]
        };
    }
    
    private static GetScheduledScanQueryDbCommandResponse CreateNotFoundResponse(string responseKey, string responseMessage)
    {
        return new GetScheduledScanQueryDbCommandResponse
        {
            Result = mdcs.common.HandlerResponse.ResultType.NotFound,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
    
    private static GetScheduledScanQueryDbCommandResponse CreateErrorResponse(string responseKey, string responseMessage)
    {
        return new GetScheduledScanQueryDbCommandResponse
        {
            Result = mdcs.common.HandlerResponse.ResultType.Error,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
