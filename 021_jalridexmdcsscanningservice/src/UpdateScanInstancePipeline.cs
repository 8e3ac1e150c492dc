/*
 * Updates a stored scan instance. It loads the instance by Id, merges the request into it,
 * validates the merged result through the mediator, writes update definitions to the repository,
 * clears the cached instance and pool entries, and publishes a pool refresh event. Every attempt
 * that finds the instance is recorded through the audit log service with its outcome, success or
 * failure. A missing instance returns NotFound without an audit entry.
 */
using Microsoft.EntityFrameworkCore;
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Pipeline for updating scan instance
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal sealed partial class UpdateScanInstancePipeline(
    IScanInstanceRepository scanInstanceRepository,
    IMediator mediator,
    IScanInstanceLogService scanInstanceLogService,
    IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher,
    ICachedProvider<ScanInstanceDto> scanInstanceCachedProvider,
    ICachedProvider<ScanPoolDto> scanPoolCachedProvider,
    ILogger<UpdateScanInstancePipeline> logger) : IUpdateScanInstancePipeline
{
    #region LoggerMessage Source Generation

    /// <summary>
    /// The LoggerMessage attribute has the bodies of these partial methods generated at compile
    /// time; each has a fixed EventId and level.
    /// </summary>
    [LoggerMessage(
        EventId = 531295140,
        Level = LogLevel.Warning,
        Message = "Scan instance with ID {ScanInstanceId} not found")]
    private partial void LogScanInstanceNotFound(string scanInstanceId);

    [LoggerMessage(
        EventId = 429944889,
        Level = LogLevel.Warning,
        Message = "Scan instance update validation failed: {ResponseMessage}")]
    private partial void LogValidationFailed(string responseMessage);

    [LoggerMessage(
        EventId = 530930779,
        Level = LogLevel.Error,
        Message = "Failed to update scan instance {ScanInstanceId}")]
    private partial void LogUpdateFailed(string scanInstanceId);

    #endregion

    #region Fields

    /// <summary>
    /// These four dependencies are null-checked when the object is built. The two cached providers
    /// and the logger are used straight from the constructor parameters.
    /// </summary>
    private readonly IScanInstanceRepository _scanInstanceRepository = scanInstanceRepository ?? throw new ArgumentNullException(nameof(scanInstanceRepository));
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    private readonly IScanInstanceLogService _scanInstanceLogService = scanInstanceLogService ?? throw new ArgumentNullException(nameof(scanInstanceLogService));
    private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));

    #endregion

    #region Public Methods
    /// <summary>
    /// Processes the <paramref name="request"/> and returns a response
    /// </summary>
    /// <param name="request">Request used to process the pipeline</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Response from the pipeline</returns>
    public async Task<UpdateScanInstanceCommandResponse> Handle(UpdateScanInstanceCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null result means no instance with that Id exists; nothing is validated, written or
        // audited in that case.
        var scanInstance = await _scanInstanceRepository.GetById(request.Id, cancellationToken);

        if (scanInstance is null)
        {
            LogScanInstanceNotFound(request.Id);
            return new UpdateScanInstanceCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the Scan Instance. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND"
            };
        }

        var executeResponse = await Execute(request, scanInstance, cancellationToken);
        // The audit entry is written after Execute and carries its response, so validation and
        // write failures are recorded as well as successes.
        await _scanInstanceLogService.LogAction(scanInstance, ScanInstanceLogAction.Update, executeResponse, request.UserInfo, cancellationToken);
        return executeResponse;
    }
    #endregion

    #region Private Methods
    private async Task<UpdateScanInstanceCommandResponse> Execute(UpdateScanInstanceCommandRequest request, ScanInstance scanInstance, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The existing entity merged with the requested changes is converted to a DTO, so the
        // validator judges the full resulting state rather than only the changed fields.
        var updatedScanInstance = ScanInstanceConverter.GetUpdatedScanInstance(scanInstance, request.ScanInstance);

        var validatorResponse = await _mediator.Send(new ScanInstanceValidatorRequest
        {
            ScanInstance = ScanInstanceConverter.ConvertToDto(updatedScanInstance)
        }, cancellationToken);

        // On validation failure, the validator's result, message, key, exception and message
        // parameters are passed through unchanged, and the repository is not touched.
        if (validatorResponse.Result != HandlerResponse.ResultType.Success)
        {
            LogValidationFailed(validatorResponse.ResponseMessage ?? string.Empty);
            return new UpdateScanInstanceCommandResponse
            {
                Result = validatorResponse.Result,
                ResponseMessage = validatorResponse.ResponseMessage,
                ResponseKey = validatorResponse.ResponseKey,
                Exception = validatorResponse.Exception,
                ResponseMessageParams = validatorResponse.ResponseMessageParams
            };
        }

        // Update definitions are built from the request's scan instance data, not from the merged
        // entity that was validated.
        var updateDefinitions = GetUpdateDefinitions(request.ScanInstance);
        var success = await _scanInstanceRepository.Update(request.Id, updateDefinitions, cancellationToken);

        // A false result from the repository becomes Failure; caches and the refresh event are
        // left untouched in that case.
        if (!success)
        {
            LogUpdateFailed(request.Id);
            return new UpdateScanInstanceCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "We were unable to update the requested Scan Instance.",
                ResponseKey = "REST_API_MSG_UPDATE_SCAN_INSTANCE_FAILED"
            };
        }

        // The cached entries are cleared only after a successful write: the instance by its own Id
        // and the pool by the instance's ScanPoolId.
        await scanInstanceCachedProvider.InvalidateEntry(scanInstance.Id, cancellationToken);
        await scanPoolCachedProvider.InvalidateEntry(scanInstance.ScanPoolId, cancellationToken);

        // Published after both cache entries are cleared, so a reload through these caches after
        // the event does not see the old entries.
        await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanInstance.ScanPoolId, ScanPoolActionType.Update, cancellationToken);

        return new UpdateScanInstanceCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }
    #endregion
}
