/*
 * Creates a scheduled scan through a fixed sequence of checks, and any check can stop it with an
 * error response. The storage and workflow IDs first go to a validator reached through MediatR.
 * The storage is then read from a cached provider, because the partition check needs its protocol
 * type. That check is published over the event bus together with the tenant ID. Only when every
 * check passes is the DTO converted and stored by the repository.
 */
using jalridex.mdcs.common;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal class CreateScheduledScanCommandHandler : IRequestHandler<
    CreateScheduledScanCommandRequest, CreateScheduledScanCommandResponse>
{
    private readonly IMediator _mediator;
    private readonly IScheduledScanRepository _scheduledScanRepository;
    private readonly IEventBusService _eventBusService;

    /// <summary>
    /// Read-only storage cache; GetStorage looks up the scan's storage by ID through it.
    /// </summary>
    private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
    
    /// <summary>
    /// Supplies the tenant ID attached to the partition validation event.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public CreateScheduledScanCommandHandler(
        IScheduledScanRepository scheduledScanRepository,
        IMediator mediator,
        IEventBusService eventBusService,
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _mediator = mediator ?? throw new System.ArgumentNullException(nameof(mediator));
        _scheduledScanRepository = scheduledScanRepository ?? throw new System.ArgumentNullException(nameof(scheduledScanRepository));
        _eventBusService = eventBusService ?? throw new System.ArgumentNullException(nameof(eventBusService));
        _storageCachedProvider = storageCachedProvider ?? throw new System.ArgumentNullException(nameof(storageCachedProvider));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new System.ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<CreateScheduledScanCommandResponse> Handle(CreateScheduledScanCommandRequest request, CancellationToken cancellationToken)
    {
        // Stops before any validator, cache or event-bus call if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var validatorResponse = await _mediator.Send(new WorkflowScanStartValidatorRequest
        {
            StorageId = request.ScheduledScanDto.StorageId,
            WorkflowId = request.ScheduledScanDto.WorkflowId
        }, cancellationToken);
        
        // Any non-Success validator result is passed back unchanged, with its key, message and
        // message parameters, so the caller sees the validator's own reason and nothing is stored.
        if (validatorResponse.Result != mdcs.common.HandlerResponse.ResultType.Success)
            return new CreateScheduledScanCommandResponse
            {
                Result = validatorResponse.Result,
                ResponseKey = validatorResponse.ResponseKey,
                ResponseMessage = validatorResponse.ResponseMessage,
                ResponseMessageParams = validatorResponse.ResponseMessageParams
            };
        
        var storage = await GetStorage(request, cancellationToken);
        // Without the storage record there is no protocol type for the partition check, so the
        // generic create error is returned.
        if (storage == null)
            return CreateGenericErrorResponse();

        // The partition is validated remotely over the event bus; ExistingStoragePartitions is
        // sent as an empty list.
        var partitionValidationResult = await _eventBusService.
            PublishValidateStoragePartitionEvent(new ValidateStoragePartitionEvent
            {
                StorageId = request.ScheduledScanDto.StorageId,
                StoragePartition = request.ScheduledScanDto.ScanPartition,
                ExistingStoragePartitions = [],
                ProtocolType = storage.StorageType.ProtocolType,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
        
        // Fails when the call itself did not succeed, or when it succeeded but reported the
        // partition as invalid.
        if (partitionValidationResult.Result != RpcResponse.ResultType.Success || !partitionValidationResult.IsValid)
        {
            // The remote key and message are reused only when the result is not Error and a key is
            // present. Example: Result Success, IsValid false and ResponseKey "X" return "X" with
            // its message, while Result Error or a blank key gives the INVALID_PARTITION fallback.
            // The returned Result is Error in both cases.
            var hasValidResponseToReturn = partitionValidationResult.Result != RpcResponse.ResultType.Error 
                                           && !string.IsNullOrWhiteSpace(partitionValidationResult.ResponseKey);
            return new CreateScheduledScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = hasValidResponseToReturn ? partitionValidationResult.ResponseMessage 
                    : "Failed to start scan. The storage partition is not valid.",
                ResponseKey = hasValidResponseToReturn ? partitionValidationResult.ResponseKey 
                    : "REST_API_MSG_START_SCAN_FAILED_INVALID_PARTITION"
            };
        }

        // Persistence is the last step, and the repository's boolean decides between Success and
        // the generic create error.
        return await _scheduledScanRepository.AddScanSchedule(
            ScanScheduleConverter.Convert(request.ScheduledScanDto), cancellationToken)
            ? new CreateScheduledScanCommandResponse { Result = HandlerResponse.ResultType.Success }
            : CreateGenericErrorResponse();
    }

    private static CreateScheduledScanCommandResponse CreateGenericErrorResponse()
    {
        return new CreateScheduledScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_UNABLE_TO_CREATE_SCHEDULED_SCAN",
            ResponseMessage = "We were unable to create the scheduled scan"
        };
    }
    
    /// <summary>
    /// Looks up the DTO's StorageId; a null return means the storage was not found.
    /// </summary>
    private async Task<NewStorage> GetStorage(CreateScheduledScanCommandRequest request,
        CancellationToken cancellationToken)
    {
        return await _storageCachedProvider.GetById(request.ScheduledScanDto.StorageId,
            cancellationToken: cancellationToken);
    }
}
