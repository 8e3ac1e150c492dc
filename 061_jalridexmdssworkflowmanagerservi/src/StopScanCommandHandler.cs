/*
 * Stops a scan by loading it from the repository and then sending a scan-completed command with
 * the requested scanning state. An unknown id returns NotFound with a fixed key. The completion
 * command receives the stored scan's id rather than the raw request id.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Command handler for stopping a scan.
/// </summary>
internal class StopScanCommandHandler : IRequestHandler<StopScanCommandRequest, StopScanCommandResponse>
{
    private readonly IScanRepository _scanRepository;
    private readonly IMediator _mediator;

    public StopScanCommandHandler(IScanRepository scanRepository, IMediator mediator)
    {
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    }

    public async Task<StopScanCommandResponse> Handle(StopScanCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Stop processing if already cancelled
        cancellationToken.ThrowIfCancellationRequested();
        
        // Get the existing scan form database.
        Scan? scan = await _scanRepository.GetById(request.ScanId, cancellationToken);

        if (scan == null)
        {
            // The missing scan is logged before returning, so the failure is recorded on the
            // service side as well as in the response.
            Log.Error("Failed to stop scan with id {ScanId}", request.ScanId);
            return new StopScanCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the Scan. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND"
            };
        }
        
        // The response of this send is not read, so the handler returns Ok whenever the scan
        // exists and the send completes without throwing.
        await _mediator.Send(new ScanCompletedCommandRequest
        {
            ScanId = scan.Id,
            ScanningState = request.ScanningState,
            UserInfo = request.UserInfo
        }, cancellationToken);
    
        return new StopScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
}
