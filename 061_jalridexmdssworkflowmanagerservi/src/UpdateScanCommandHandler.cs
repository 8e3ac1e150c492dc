/*
 * Updates a scan in a fixed order. It loads the scan, validates the workflow it will use, and
 * applies the property changes through the repository. It then builds a response that includes the
 * new workflow and the storage. If the scan exists, the outcome is audited when the request asks
 * for it, and the scan's cache entry is always invalidated, whether or not the update succeeded.
 */
using System.Linq.Expressions;
using MediatR;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Command handler for updating a scan.
/// </summary>
internal partial class UpdateScanCommandHandler : IRequestHandler<UpdateScanCommandRequest, UpdateScanCommandResponse>
{
    /// <summary>
    /// Used only when the request sets LogAudit.
    /// </summary>
    private IScanLogService _scanLogService;

    /// <summary>
    /// Holds the same instance as _mediator; Execute uses it for the workflow lookup.
    /// </summary>
    private IMediator _injectedMediator;
    
    private readonly IMediator _mediator;
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    /// <summary>
    /// The entry for the updated scan is invalidated on every pass that finds the scan, whatever
    /// the update's outcome.
    /// </summary>
    private readonly ICachedProvider<ScanDto> _scanCachedProvider;
    private readonly IScanRepository _scanRepository;

    /// <summary>
    /// Creates a new instance of <see cref="UpdateScanCommandHandler"/>
    /// </summary>
    /// <param name="scanRepository">The repository that handles scan data.</param>
    /// <param name="scanLogService">Service that logs a scan related action.</param>
    /// <param name="storageCachedProvider">Query the storages cache to retrieve the storage information.</param>
    /// <param name="scanCachedProvider">Storage the scan information.</param>
    /// <exception cref="ArgumentNullException">If any parameter is null throw exception.</exception>
    public UpdateScanCommandHandler(IScanRepository scanRepository, IScanLogService scanLogService, IMediator mediator, IReadCachedProvider<NewStorage> storageCachedProvider, ICachedProvider<ScanDto> scanCachedProvider)
    {
        _scanLogService = scanLogService;

        _injectedMediator = mediator;
        _mediator = _injectedMediator ?? throw new ArgumentNullException(nameof(mediator));
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        _scanCachedProvider = scanCachedProvider ?? throw new ArgumentNullException(nameof(scanCachedProvider));
        _scanRepository =  scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
    }
    
    /// <summary>
    /// Updates the scan information and generates a log to audit the action.
    /// </summary>
    /// <param name="request">The request object.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> representing the request.</param>
    /// <returns>A <see cref="UpdateScanCommandResponse"/> representing the result of the command.</returns>
    public async Task<UpdateScanCommandResponse> Handle(UpdateScanCommandRequest request, CancellationToken cancellationToken)
    {
        // Stop processing if already cancelled
        cancellationToken.ThrowIfCancellationRequested();
        
        // Get the existing scan from database.
        Scan? scan = await _scanRepository.GetById(request.Scan.ScanId, cancellationToken);
        // Returns before both auditing and cache invalidation, because there is no scan to log or
        // evict.
        if (scan == null)
        {
            return new UpdateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the Scan. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND"
            };
        }

        // A workflow id in the request takes priority over the scan's stored one. For example, a
        // null request id with stored "w1" validates "w1" against the scan's storage; a blank
        // result skips validation entirely.
        var workflowId = request.Scan.WorkflowId ?? scan.WorkflowId;
        if (!string.IsNullOrWhiteSpace(workflowId))
        {
            var workflowValidation = await _mediator.Send(new WorkflowScanStartValidatorRequest
            {
                StorageId = scan.StorageId,
                WorkflowId = workflowId
            }, cancellationToken);

            // A validation failure is passed back unchanged, and nothing has been written at this
            // point.
            if (workflowValidation.Result != HandlerResponse.ResultType.Ok)
            {
                return new UpdateScanCommandResponse
                {
                    Result = workflowValidation.Result,
                    ResponseKey = workflowValidation.ResponseKey,
                    ResponseMessage = workflowValidation.ResponseMessage,
                    ResponseMessageParams = workflowValidation.ResponseMessageParams
                };
            }
        }
        
        // Runs for both success and failure results, so the audit entry and the cache invalidation
        // below also happen after a failed update.
        UpdateScanCommandResponse executeResponse = await Execute(request, scan.StorageId, cancellationToken);
        if (request.Scan.LogAudit)
        {
            // The workflow passed here is null unless the request supplied a workflow id that was
            // then found.
            await _scanLogService.LogAction(scan, ScanLogAction.Update, executeResponse, request.UserInfo, executeResponse.Workflow, null, cancellationToken);
        }

        // Evicts the cached copy so later reads load the updated scan from the repository.
        await _scanCachedProvider.InvalidateEntry(scan.Id, cancellationToken);
        return executeResponse;
    }

    /// <summary>
    /// The update is written first, then the workflow is looked up, then the storage. A failure in
    /// either lookup therefore returns an error even though the scan's rows have already changed.
    /// </summary>
    private async Task<UpdateScanCommandResponse> Execute(UpdateScanCommandRequest request, string storageId, CancellationToken cancellationToken)
    {
        // Starts as an empty response so that Workflow stays null when the request carries no
        // workflow id.
        GetSingleWorkflowQueryResponse getSingleWorkflowQueryResponse = new GetSingleWorkflowQueryResponse();
        Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> definition = GetUpdateDefinitions(request.Scan);

        // The repository applies the definitions built by GetUpdateDefinitions; a false return
        // means the scan was not updated.
        if (!await _scanRepository.Update(request.Scan.ScanId, definition, cancellationToken))
        {
            return new UpdateScanCommandResponse()
            {
                Result = HandlerResponse.ResultType.BadRequest,
                ResponseMessage = "We were unable to update the requested Scan.",
                ResponseKey = "REST_API_MSG_UPDATE_SCAN_FAILED"
            };
        }
        
        // Looks up only the workflow id given in the request, never the fallback to the scan's
        // stored id used for validation.
        if (request.Scan.WorkflowId != null)
        {
            getSingleWorkflowQueryResponse = await _injectedMediator.Send(new GetSingleWorkflowQueryRequest
            {
                SingleWorkflowFilter = new SingleWorkflowFilter
                {
                    WorkflowId = request.Scan.WorkflowId
                }
            }, cancellationToken);

            // Any result other than Ok from the lookup is reported as NotFound.
            if (getSingleWorkflowQueryResponse.Result != HandlerResponse.ResultType.Ok)
            {
                return new UpdateScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "We were unable to update the provided Scan because the provided Workflow ID is invalid.",
                    ResponseKey = "REST_API_MSG_UPDATE_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID"
                };
            }
        }

        // Looks up the storage by the id held on the stored scan, not by anything in the request.
        NewStorage? storage = await _storageCachedProvider.GetById(storageId, cancellationToken);
        if (storage != null)
        {
            return new UpdateScanCommandResponse
            {
                Workflow = getSingleWorkflowQueryResponse.Workflow,
                Storage = storage,
                Result = HandlerResponse.ResultType.Ok,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
        
        // A missing storage ends in BadRequest even though the scan update has already been
        // written.
        Log.Error("Failed to retrieve storage with ID {StorageId}", storageId);
        return new UpdateScanCommandResponse
        {
            Result = HandlerResponse.ResultType.BadRequest,
            ResponseMessage = "No Storage was found by StorageId",
            ResponseKey = "REST_API_MSG_NO_STORAGE"
        };
    }
}
