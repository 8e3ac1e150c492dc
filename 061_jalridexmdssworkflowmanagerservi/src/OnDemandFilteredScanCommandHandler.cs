/*
 * Starts an on-demand filtered discovery for one scan. It first resolves the scan's storage and
 * then that storage's account through cached lookups. It then asks the mediator to record a
 * workflow snapshot, publishes an OnDemandFilteredDiscoveryEvent on the event bus and records a
 * Started process status. Each stage must succeed before the next runs. A missing storage or
 * account, a failed snapshot or null filter parameters end the call with an error response from
 * CreateErrorResponse instead of an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal partial class OnDemandFilteredScanCommandHandler : IRequestHandler<OnDemandFilteredScanCommandRequest, OnDemandFilteredScanCommandResponse>
{
    private readonly ILogger<OnDemandFilteredScanCommandHandler> _logger;
    private readonly IEventBusService _eventBusService;
    private readonly IProcessLogService _processLogService;
    /// <summary>
    /// Lookups go through these read caches, so a storage or account missing from them comes back
    /// as null and is handled as "not found".
    /// </summary>
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IMediator _mediator;

    /// <summary>
    /// Copied into DiscoveryInformation.ObjectDiscoveryType of every event this handler publishes.
    /// </summary>
    private const int OnDemand = 2;

    public OnDemandFilteredScanCommandHandler(ILogger<OnDemandFilteredScanCommandHandler> logger,
        IEventBusService eventBusService,
        IProcessLogService processLogService,
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IReadCachedProvider<AccountDto> accountCachedProvider,
        IEventBusTenantProvider eventBusTenantProvider,
        IMediator mediator)
    {
        _logger = logger;
        _eventBusService = eventBusService;
        _processLogService = processLogService;
        _storageCachedProvider = storageCachedProvider;
        _accountCachedProvider = accountCachedProvider;
        _eventBusTenantProvider = eventBusTenantProvider;
        _mediator = mediator;
    }

    /// <summary>
    /// Returns Success only after the event is published and the process status is logged.
    /// Cancellation before the first lookup throws instead of returning a response.
    /// </summary>
    public async Task<OnDemandFilteredScanCommandResponse> Handle(OnDemandFilteredScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The account is not looked up from the request: it comes from the storage's AccountId, so
        // the storage must resolve first.
        var storage = await _storageCachedProvider.GetById(request.Scan.StorageId, cancellationToken);
        if (storage == null)
        {
            LogStorageNotFound(request.Scan.StorageId, request.Scan.Id);
            return CreateErrorResponse("Storage not found");
        }

        var account = await _accountCachedProvider.GetById(storage.AccountId, cancellationToken);
        if (account == null)
        {
            LogAccountNotFound(storage.AccountId, request.Scan.Id);
            return CreateErrorResponse("Account not found");
        }

        // The snapshot is stamped with the current UTC time as the scan start and carries the
        // resolved storage and account, so it must come after both lookups.
        var createSnapshotResponse = await _mediator.Send(new AddScanWorkflowSnapshotCommandRequest()
        {
            ScanId = request.Scan.Id,
            WorkflowId = request.WorkflowId,
            ScanStartTime = DateTime.UtcNow,
            Storage = storage,
            Account = account
        }, cancellationToken);

        // Any result other than Success, including a non-error status, is treated as failure here.
        if (createSnapshotResponse.Result != HandlerResponse.ResultType.Success)
        {
            LogWorkflowSnapshotCreationFailed(request.Scan.Id, request.WorkflowId);
            return CreateErrorResponse("Failed to create workflow snapshot");
        }

        // Only this block is guarded. Exceptions from the lookups or the snapshot send above
        // propagate to the caller unchanged.
        try
        {
            if (request.FilterParameters == null)
            {
                LogFilterParametersNull(request.Scan.Id);
                return CreateErrorResponse("Filter parameters cannot be null");
            }

            // Create OnDemandFilteredDiscoveryEvent
            var onDemandFilteredEvent = new OnDemandFilteredDiscoveryEvent
            {
                ScanId = request.Scan.Id,
                WorkflowId = request.WorkflowId,
                UserInfo = request.UserInfo,
                FileEnumerationFilter = request.FilterParameters,
                DiscoveryInformation = new ObjectDatabaseDiscoveryInformation
                {
                    ObjectDiscoveryType = OnDemand,
                    StorageProtocolType = request.StorageProtocolType,
                    Passwords = request.Passwords,
                    DiscoveryMode = DiscoveryMode.Database
                },
                MessagePriority = request.Scan.Priority,
                TenantId = _eventBusTenantProvider.TenantId
            };

            // Publish the filtered discovery event
            await _eventBusService.PublishOnDemandFilteredDiscoveryEvent(onDemandFilteredEvent, cancellationToken);

            // Reached only after PublishOnDemandFilteredDiscoveryEvent completes without throwing.
            LogOnDemandFilteredScanInitiated(request.Scan.Id, request.WorkflowId);

            // Runs after publishing, so if this call throws, the event has already gone out but
            // the caller still receives an error response from the catch below.
            await _processLogService.LogProcessStatus(storage, request.Scan, ProcessActionType.Started, cancellationToken);

            return new OnDemandFilteredScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // OperationCanceledException is excluded by the filter and propagates. Every other
            // exception is logged with its stack and turned into a response.
            LogOnDemandFilteredScanFailed(ex, request.Scan.Id);
            // The exception message is appended to the response text, for example "Failed to
            // initiate filtered scan: timeout".
            return CreateErrorResponse($"Failed to initiate filtered scan: {ex.Message}");
        }
    }

    /// <summary>
    /// All failure paths share the same ResponseKey and differ only in ResponseMessage.
    /// </summary>
    private static OnDemandFilteredScanCommandResponse CreateErrorResponse(string message)
    {
        return new OnDemandFilteredScanCommandResponse()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = message,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
        };
    }

    /// <summary>
    /// These partial methods get their bodies from the LoggerMessage source generator, which writes
    /// through the _logger field.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Error, Message = "Storage with storageID {StorageId} not found for scanId {ScanId}")]
    partial void LogStorageNotFound(string storageId, string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Account with accountID {AccountId} not found for scanId {ScanId}")]
    partial void LogAccountNotFound(string accountId, string scanId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to create workflow snapshot for scanId {ScanId} with workflowId {WorkflowId}")]
    partial void LogWorkflowSnapshotCreationFailed(string scanId, string workflowId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Filter parameters cannot be null for on-demand filtered scan for scanId {ScanId}")]
    partial void LogFilterParametersNull(string scanId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Successfully initiated on-demand filtered scan for scanId {ScanId} with workflowId {WorkflowId}")]
    partial void LogOnDemandFilteredScanInitiated(string scanId, string workflowId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Failed to initiate on-demand filtered scan for scanId {ScanId}")]
    partial void LogOnDemandFilteredScanFailed(Exception ex, string scanId);
}
