/*
 * Handles a request to add a scan pool: the pool is converted to its domain form and validated
 * through the mediator. When the pool is marked as default, it is also checked against any
 * existing default of the same type. It is then stored and announced with an Add refresh event.
 * The response from these steps, success or failure, is handed to the scan pool log service with
 * the request's user info; no cache entry is invalidated on this path.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using MediatR;
using Microsoft.Extensions.Logging;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class AddScanPoolCommandHandler : IRequestHandler<AddScanPoolCommandRequest, AddScanPoolCommandResponse>
{
    /// <summary>
    /// Not read directly; the LoggerMessage-generated partial methods at the end of the class log
    /// through this field.
    /// </summary>
    private readonly ILogger<AddScanPoolCommandHandler> _logger;
    private readonly IScanPoolRepository _scanPoolRepository;
    private readonly IMediator _mediator;
    private readonly IScanPoolLogService _scanPoolLogService;
    private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;

    public AddScanPoolCommandHandler(IScanPoolRepository scanPoolRepository, IMediator mediator, IScanPoolLogService scanPoolLogService,
        IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher, ILogger<AddScanPoolCommandHandler> logger)
    {
        _logger = logger;
        _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _scanPoolLogService = scanPoolLogService ?? throw new ArgumentNullException(nameof(scanPoolLogService));
        _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));
    }

    public async Task<AddScanPoolCommandResponse> Handle(AddScanPoolCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanPool = ScanPoolConverter.Convert(request.ScanPool);

        var executeResponse = await Execute(scanPool, cancellationToken);

        // Audits every returned outcome, including validation failures and default conflicts; an
        // exception thrown by Execute skips it.
        await _scanPoolLogService.LogAction(scanPool, ScanPoolLogAction.Add,
            executeResponse, request.UserInfo, cancellationToken);

        return executeResponse;
    }

    private async Task<AddScanPoolCommandResponse> Execute(ScanPool scanPool, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The domain object itself goes to the validator, so validation sees the same values that
        // are later stored.
        var validationResponse = await _mediator.Send(new ScanPoolValidatorRequest
        {
            ScanPool = scanPool
        }, cancellationToken);

        // On a non-Success validation result only the result, message and key are copied into the
        // response, and nothing is stored.
        if (validationResponse.Result != HandlerResponse.ResultType.Success)
        {
            LogValidationFailed(validationResponse.ResponseMessage ?? string.Empty);

            return new AddScanPoolCommandResponse
            {
                Result = validationResponse.Result,
                ResponseMessage = validationResponse.ResponseMessage,
                ResponseKey = validationResponse.ResponseKey
            };
        }

        // Only one default pool per ScanPoolType is allowed: a new default is rejected when
        // GetDefault finds an existing default of that type, while non-default pools skip the
        // lookup. For example, adding a second default pool of a type that already has one returns
        // the DEFAULT_EXISTS failure without calling Add.
        if (scanPool.IsDefault)
        {
            var existingDefault = await _scanPoolRepository.GetDefault(scanPool.ScanPoolType, cancellationToken);

            if (existingDefault != null)
            {
                LogDefaultAlreadyExists();

                return new AddScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseMessage = "We were unable to create the provided Scan Pool because a default one already exists.",
                    ResponseKey = "REST_API_MSG_ADD_SCAN_POOL_FAILED_DEFAULT_EXISTS"
                };
            }
        }

        // A false return ends the request with a generic failure message and key, and no event is
        // published.
        var isSuccessfullyAdded = await _scanPoolRepository.Add(scanPool, cancellationToken);

        if (!isSuccessfullyAdded)
        {
            LogAddFailed();

            return new AddScanPoolCommandResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = "We were unable to create the provided Scan Pool.",
                ResponseKey = "REST_API_MSG_ADD_SCAN_POOL_FAILED"
            };
        }

        // Published only after a successful Add, using the stored pool's Id with the Add action.
        await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanPool.Id, ScanPoolActionType.Add,
            cancellationToken);

        return new AddScanPoolCommandResponse
        {
            ScanPoolId = scanPool.Id,
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
        };
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "Scan pool validation failed: {ResponseMessage}")]
    private partial void LogValidationFailed(string responseMessage);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Cannot add scan pool: a default scan pool of the same type already exists")]
    private partial void LogDefaultAlreadyExists();

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to add scan pool")]
    private partial void LogAddFailed();
}
