/*
 * Updates a stored scan pool. It loads the pool by Id, merges the request into it, validates the
 * merged entity through the mediator, writes update definitions to the repository and clears the
 * pool's cache entry. Every attempt that finds the pool is recorded through the pool audit log
 * service with its outcome. A missing pool returns NotFound without an audit entry. Unlike the
 * instance update, no refresh event is published.
 */
using Microsoft.EntityFrameworkCore;
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Pipeline for updating scan pool
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class UpdateScanPoolCommandHandler(
    IScanPoolRepository scanPoolRepository,
    IMediator mediator,
    IScanPoolLogService scanPoolLogService,
    ICachedProvider<ScanPoolDto> scanPoolCachedProvider,
    ILogger<UpdateScanPoolCommandHandler> logger) : IRequestHandler<UpdateScanPoolCommandRequest, UpdateScanPoolCommandResponse>
{
    #region Fields
    /// <summary>
    /// The three injected services are null-checked at construction; the cached provider and the
    /// logger are used straight from the constructor parameters.
    /// </summary>
    private readonly IScanPoolRepository _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    private readonly IScanPoolLogService _scanPoolLogService = scanPoolLogService ?? throw new ArgumentNullException(nameof(scanPoolLogService));
    #endregion

    #region LoggerMessage Source Generation

    /// <summary>
    /// Compile-time generated log methods; the attribute supplies each entry's EventId, level and
    /// message template.
    /// </summary>
    [LoggerMessage(
        EventId = 1021921089,
        Level = LogLevel.Warning,
        Message = "Scan pool with ID {ScanPoolId} not found")]
    private partial void LogScanPoolNotFound(string scanPoolId);

    [LoggerMessage(
        EventId = 429944889,
        Level = LogLevel.Warning,
        Message = "Scan pool update validation failed: {ResponseMessage}")]
    private partial void LogValidationFailed(string responseMessage);

    [LoggerMessage(
        EventId = 530930779,
        Level = LogLevel.Error,
        Message = "Failed to update scan pool {ScanPoolId}")]
    private partial void LogUpdateFailed(string scanPoolId);

    #endregion

    #region Public Methods
    /// <summary>
    /// Processes the <paramref name="request"/> and returns a response
    /// </summary>
    /// <param name="request">Request used to process the pipeline</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the pipeline</returns>
    public async Task<UpdateScanPoolCommandResponse> Handle(UpdateScanPoolCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null result means the Id matches no pool, and the request ends here with NotFound.
        var scanPool = await _scanPoolRepository.GetById(request.Id, cancellationToken);

        if (scanPool is null)
        {
            LogScanPoolNotFound(request.Id);
            return new UpdateScanPoolCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the Scan Pool. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND"
            };
        }

        var executeResponse = await Execute(request, scanPool, cancellationToken);
        // The audit entry carries Execute's response, so rejected and failed updates are recorded
        // as well as successful ones.
        await _scanPoolLogService.LogAction(scanPool, ScanPoolLogAction.Update, executeResponse, request.UserInfo, cancellationToken);
        return executeResponse;
    }
    #endregion

    #region Private Methods
    private async Task<UpdateScanPoolCommandResponse> Execute(UpdateScanPoolCommandRequest request, ScanPool scanPool, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The existing pool merged with the requested changes is what the validator sees, passed
        // as the entity itself rather than as a DTO.
        var updatedScanPool = ScanPoolConverter.GetUpdatedScanPool(scanPool, request.ScanPool);

        var validatorResponse = await _mediator.Send(new ScanPoolValidatorRequest
        {
            ScanPool = updatedScanPool
        }, cancellationToken);

        // Only the result, message and key are copied from a failed validation; the repository is
        // not called.
        if (validatorResponse.Result != HandlerResponse.ResultType.Success)
        {
            LogValidationFailed(validatorResponse.ResponseMessage ?? string.Empty);
            return new UpdateScanPoolCommandResponse
            {
                Result = validatorResponse.Result,
                ResponseMessage = validatorResponse.ResponseMessage,
                ResponseKey = validatorResponse.ResponseKey
            };
        }

        // Definitions come from the request's pool data, not from the merged entity that was
        // validated.
        var updateDefinitions = GetUpdateDefinitions(request.ScanPool);
        var success = await _scanPoolRepository.Update(request.Id, updateDefinitions, cancellationToken);

        // A false result from the repository becomes Failure, and the cache entry is kept.
        if (!success)
        {
            LogUpdateFailed(request.Id);
            return new UpdateScanPoolCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "We were unable to update the requested Scan Pool.",
                ResponseKey = "REST_API_MSG_UPDATE_SCAN_POOL_FAILED"
            };
        }

        // Cleared only after a successful write, using request.Id, the same Id the pool was loaded
        // by.
        await scanPoolCachedProvider.InvalidateEntry(request.Id, cancellationToken);

        return new UpdateScanPoolCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
    #endregion
}
