/*
 * Handles a request to add a scan instance: the instance is converted to its domain form, checked
 * by a validator sent through the mediator, and stored through the repository. On success the
 * owning scan pool's cache entry is dropped and a refresh event for that pool is published.
 * Whatever Execute returns, success or failure, then goes to the scan instance log service with
 * the request's user info, so each request that does not throw leaves one audit entry.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using MediatR;
using Microsoft.Extensions.Logging;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class AddScanInstanceCommandPipeline : IAddScanInstanceCommandPipeline
{
    private readonly ICachedProvider<ScanPoolDto> _scanPoolCachedProvider;
    /// <summary>
    /// Not read directly; the LoggerMessage-generated partial methods at the end of the class log
    /// through this field.
    /// </summary>
    private readonly ILogger<AddScanInstanceCommandPipeline> _logger;
    private readonly IScanInstanceRepository _scanInstanceRepository;
    private readonly IMediator _mediator;
    private readonly IScanInstanceLogService _scanInstanceLogService;
    private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;

    public AddScanInstanceCommandPipeline(IScanInstanceRepository scanInstanceRepository,
        IMediator mediator,
        IScanInstanceLogService scanInstanceLogService,
        IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher,
        ICachedProvider<ScanPoolDto> scanPoolCachedProvider,
        ILogger<AddScanInstanceCommandPipeline> logger)
    {
        _scanPoolCachedProvider = scanPoolCachedProvider;
        _logger = logger;
        _scanInstanceRepository = scanInstanceRepository ?? throw new ArgumentNullException(nameof(scanInstanceRepository));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _scanInstanceLogService = scanInstanceLogService ?? throw new ArgumentNullException(nameof(scanInstanceLogService));
        _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));
    }

    public async Task<AddScanInstanceCommandResponse> Handle(AddScanInstanceCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanInstance = ScanInstanceConverter.Convert(request.ScanInstance);

        var executeResponse = await Execute(scanInstance, cancellationToken);

        // Runs after Execute on every returned outcome, so failed validations and failed inserts
        // are audited too; an exception thrown by Execute skips it.
        await _scanInstanceLogService.LogAction(scanInstance, ScanInstanceLogAction.Add,
            executeResponse, request.UserInfo, cancellationToken);

        return executeResponse;
    }

    private async Task<AddScanInstanceCommandResponse> Execute(ScanInstance scanInstance, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The validator takes the DTO form, so the converted domain instance is turned back into a
        // DTO for it.
        var validationResponse = await _mediator.Send(new ScanInstanceValidatorRequest
        {
            ScanInstance = ScanInstanceConverter.ConvertToDto(scanInstance)
        }, cancellationToken);

        // Any result other than Success, such as Failure or Conflict, stops here before the
        // repository is touched, and the validator's result, message, key, exception and message
        // parameters are passed back unchanged.
        if (validationResponse.Result != HandlerResponse.ResultType.Success)
        {
            LogValidationFailed(validationResponse.ResponseMessage ?? string.Empty);

            return new AddScanInstanceCommandResponse
            {
                Result = validationResponse.Result,
                ResponseMessage = validationResponse.ResponseMessage,
                ResponseKey = validationResponse.ResponseKey,
                Exception = validationResponse.Exception,
                ResponseMessageParams = validationResponse.ResponseMessageParams
            };
        }

        // A false return from Add ends the request with a fixed failure message and key, and the
        // cache and event steps below are skipped.
        var isSuccessfullyAdded = await _scanInstanceRepository.Add(scanInstance, cancellationToken);

        if (!isSuccessfullyAdded)
        {
            LogAddFailed();

            return new AddScanInstanceCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "We were unable to create the provided Scan Instance.",
                ResponseKey = "REST_API_MSG_ADD_SCAN_INSTANCE_FAILED"
            };
        }

        // Invalidation comes before the publish, so the pool's cached entry is already dropped
        // when the refresh event goes out.
        await _scanPoolCachedProvider.InvalidateEntry(scanInstance.ScanPoolId, cancellationToken);

        // The new instance is announced as an Update of its owning pool, keyed by ScanPoolId, not
        // as an Add.
        await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanInstance.ScanPoolId,
            ScanPoolActionType.Update, cancellationToken);

        return new AddScanInstanceCommandResponse
        {
            ScanInstanceId = scanInstance.Id,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS"
        };
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "Scan instance validation failed: {ResponseMessage}")]
    private partial void LogValidationFailed(string responseMessage);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to add scan instance")]
    private partial void LogAddFailed();
}
