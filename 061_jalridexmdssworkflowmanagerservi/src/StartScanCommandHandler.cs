/*
 * Starts a non-real-time scan by running a chain of checks and then two side effects, recording
 * the scan and announcing discovery. The workflow is validated through the mediator, the storage
 * is loaded from the cache, and the storage must use an enabled protocol and be operational.
 * Real-time scans are turned away, and so are reserved names and partitions that the event bus
 * rejects. Each step returns its own failure response straight away, so the scan is added and the
 * discovery event is published only after every check has passed, and in that order.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal class StartScanCommandHandler : IRequestHandler<StartScanCommandRequest, StartScanCommandResponse>
{
    /// <summary>
    /// Used twice: once to validate the workflow and once to add the scan record.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly IEventBusService _eventBusService;
    /// <summary>
    /// Read-only cache that resolves the request's storage id to a storage before any validation of
    /// the storage itself.
    /// </summary>
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    /// <summary>
    /// Supplies the tenant id that is stamped on both the partition-validation event and the
    /// discovery event.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    
    public StartScanCommandHandler(
        IMediator mediator,
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        // The null checks make construction fail fast, so no handler exists with a missing
        // dependency.
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    /// <summary>
    /// The order of the checks sets which error a caller sees when several apply; for example, a
    /// real-time request against a non-operational storage gets the not-operational error.
    /// </summary>
    public async Task<StartScanCommandResponse> Handle(StartScanCommandRequest request,
        CancellationToken cancellationToken)
    {
        // Stop processing if already cancelled
        cancellationToken.ThrowIfCancellationRequested();

        // Workflow validation runs before the storage lookup, so an invalid workflow is reported
        // even when the storage id is also bad.
        StartScanCommandResponse workflowValidResponse = await ValidateWorkflow(request, cancellationToken);
        if (workflowValidResponse.Result != HandlerResponse.ResultType.Ok)
        {
            return workflowValidResponse;
        }

        NewStorage? storage = await GetStorage(request, cancellationToken);
        if (storage == null)
        {
            // An unknown storage id produces the generic BadRequest error.
            return StartScanCommandResponse.CreateGenericErrorResponse();
        }

        StartScanCommandResponse storageValidResponse = ValidateStorage(request, storage);
        if (storageValidResponse.Result != HandlerResponse.ResultType.Ok)
        {
            return storageValidResponse;
        }

        // The real-time rejection comes only after the storage checks, so it is reached only for
        // an existing, enabled and operational storage.
        if (request.ScanType == ScanType.RealTime)
        {
            Log.Error("RTP scans should be handled through the dedicated CreateRtpScan and ConfigureRtpScan events, not through StartScanEvent.");
            var errorResponse = StartScanCommandResponse.CreateGenericErrorResponse();
            return errorResponse;
        }

        return await HandleNonRealTimeScan(request, storage, cancellationToken);
    }

    /// <summary>
    /// Turns the validator's response into this handler's response type. On success only the Ok
    /// result is kept; on failure the result, key, message and message parameters are copied
    /// unchanged.
    /// </summary>
    private async Task<StartScanCommandResponse> ValidateWorkflow(StartScanCommandRequest request, CancellationToken cancellationToken)
    {
        var response = await _mediator.Send(new WorkflowScanStartValidatorRequest
        {
            StorageId = request.StorageId,
            WorkflowId = request.WorkflowId
        }, cancellationToken);
        
        if (response.Result == HandlerResponse.ResultType.Ok)
        {
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Ok
            };
        }

        return new StartScanCommandResponse
        {
            Result = response.Result,
            ResponseKey = response.ResponseKey,
            ResponseMessage = response.ResponseMessage,
            ResponseMessageParams = response.ResponseMessageParams
        };
    }

    private async Task<StartScanCommandResponse> HandleNonRealTimeScan(
        StartScanCommandRequest request,
        NewStorage storage,
        CancellationToken cancellationToken)
    {
        // Checked before any event bus call, so a reserved name never causes a
        // partition-validation round trip.
        if (IsReservedName(request.Name))
        {
            return CreateReservedNameErrorResponse();
        }

        // The requested partition is validated alone, because the list of existing partitions is
        // sent empty, together with the storage's protocol type and the tenant.
        var validatePartitionResult = await _eventBusService.PublishValidateStoragePartitionEvent(new ValidateStoragePartitionEvent
        {
            StorageId = storage.Id,
            StoragePartition = request.ScanPartition,
            ExistingStoragePartitions = [],
            ProtocolType = storage.StorageType.ProtocolType,
            TenantId = _eventBusTenantProvider.TenantId,
        }, cancellationToken);

        // A failure covers two cases: the call itself did not succeed, or it succeeded but
        // reported the partition as invalid.
        if (validatePartitionResult.Result != RpcResponse.ResultType.Ok || !validatePartitionResult.IsValid)
        {
            // The remote key and message are passed through only when the call failed and returned
            // a key. For example, Result Ok with IsValid false gives the fixed invalid-partition
            // key, while a failed call with a non-blank key returns that key.
            bool hasLocalizedMessage = validatePartitionResult.Result != RpcResponse.ResultType.Ok
                                       && !string.IsNullOrWhiteSpace(validatePartitionResult.ResponseKey);

            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.BadRequest,
                ResponseMessage = hasLocalizedMessage ? validatePartitionResult.ResponseMessage : "Failed to start scan. The storage partition is not valid.",
                ResponseKey = hasLocalizedMessage ? validatePartitionResult.ResponseKey : "REST_API_MSG_START_SCAN_FAILED_INVALID_PARTITION"
            };
        }

        AddScanCommandResponse addScanResponse = await AddScan(request, storage.Id, cancellationToken);
        // A blank scan id counts as a failure even when the result is Ok, because the discovery
        // event needs the id.
        if (addScanResponse.Result != HandlerResponse.ResultType.Ok || string.IsNullOrWhiteSpace(addScanResponse.ScanId))
        {
            return CreateAddScanErrorResponse(addScanResponse);
        }
        
        // Published only after the scan is stored, so the event refers to a scan id that already
        // exists.
        await PublishStartDiscoveryEvent(addScanResponse.ScanId, request, storage.StorageType.ProtocolType, cancellationToken);
        return StartScanCommandResponse.CreateSuccessResponse(addScanResponse.ScanId);
    }

    /// <summary>
    /// StartTime is set to the current UTC time when the scan is added, not taken from the request.
    /// </summary>
    private async Task<AddScanCommandResponse> AddScan(StartScanCommandRequest request, string storageId, CancellationToken cancellationToken)
    {
        return await _mediator.Send(new AddScanCommandRequest
        {
            Scan = new AddScanDto
            {
                StorageId = storageId,
                Name = request.Name,
                UserId = request.UserInfo.UserId,
                ScanScheduleId = request.ScanScheduleId,
                ScanType = request.ScanType,
                StartTime = DateTime.UtcNow,
                ScanPartition = request.ScanPartition,
                Priority = request.Priority,
                ScanConfigDto = request.ScanConfigDto,
                AdditionalProperties = request.AdditionalProperties,
                WorkflowId = request.WorkflowId
            },
            UserInfo = request.UserInfo
        }, cancellationToken);
    }

    private async Task PublishStartDiscoveryEvent(string scanId, StartScanCommandRequest request, StorageProtocolType storageProtocolType, CancellationToken cancellationToken)
    {
        // If cancellation arrives here, the exception propagates and no discovery event is
        // published, even though the scan record was already added.
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService.PublishStartDiscoveryEvent(new StartDiscoveryEvent
        {
            ScanId = scanId,
            DiscoveryInformation = new StorageDiscoveryInformation(storageProtocolType)
            {
                ScanPartition = request.ScanPartition
            },
            UserInfo = request.UserInfo,
            MessagePriority = request.Priority,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    /// <summary>
    /// The protocol check comes before the status check, and both failures use BadRequest; only the
    /// status failure is logged.
    /// </summary>
    private static StartScanCommandResponse ValidateStorage(StartScanCommandRequest request, NewStorage storage)
    {
        if (!IsProtocolTypeEnabled(storage.StorageType.ProtocolType))
        {
            return StartScanCommandResponse.CreateProtocolNotEnabledErrorResponse(HandlerResponse.ResultType.BadRequest);
        }
        
        if (storage.StorageStatus.StatusType != StorageStatusType.Operational)
        {
            Log.Error("Failed to start scan for storage with ID {StorageId}. Storage status {StorageStatus} is not operational.", request.StorageId, Enum.GetName(storage.StorageStatus.StatusType));
            return StartScanCommandResponse.CreateNotOperationalErrorResponse(HandlerResponse.ResultType.BadRequest);
        }

        return new StartScanCommandResponse()
        {
            Result = HandlerResponse.ResultType.Ok
        };
    }
    
    private async Task<NewStorage?> GetStorage(StartScanCommandRequest request, CancellationToken cancellationToken)
    {
        return await _storageCachedProvider.GetById(request.StorageId, cancellationToken);
    }

    /// <summary>
    /// Matches the whole name, ignoring case. "real time process" is reserved, while "Real Time
    /// Process 2", null and whitespace are not.
    /// </summary>
    private static bool IsReservedName(string? name)
    {
        return !string.IsNullOrWhiteSpace(name)
               && string.Equals(name, "Real Time Process", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsProtocolTypeEnabled(StorageProtocolType protocolType)
    {
        // The enum's integer value is looked up in the configured set of enabled modules.
        return CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);
    }

    private static StartScanCommandResponse CreateReservedNameErrorResponse()
    {
        return new StartScanCommandResponse
        {
            Result = HandlerResponse.ResultType.BadRequest,
            ResponseMessage = "REST_API_MSG_ADD_SCAN_FAILED_NAME_RESERVED",
            ResponseKey = "REST_API_MSG_ADD_SCAN_FAILED_NAME_RESERVED"
        };
    }

    /// <summary>
    /// Copies the add-scan key and message but always sets BadRequest, whatever result the add-scan
    /// command returned.
    /// </summary>
    private static StartScanCommandResponse CreateAddScanErrorResponse(AddScanCommandResponse addScanResponse)
    {
        return new StartScanCommandResponse
        {
            Result = HandlerResponse.ResultType.BadRequest,
            ResponseMessage = addScanResponse.ResponseMessage,
            ResponseKey = addScanResponse.ResponseKey
        };
    }
}
