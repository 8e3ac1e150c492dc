/*
 * Updates a scheduled scan in place. Handle validates the request first, then builds one EF Core
 * SetPropertyCalls expression by combining the property updates the request asks for, and passes
 * that expression with the schedule id to the repository. Validation runs in a fixed order: the
 * request must carry a DTO or update parameters, the schedule must exist, the workflow scan start
 * validator must pass, and the storage partition must be valid. The partition check is an RPC over
 * the event bus and applies only when a DTO is sent. Any failing step returns its response, and
 * nothing is written.
 */
using MediatR;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Linq.Expressions;
using static jalridex.mdcs.common.HandlerResponse;

namespace jalridex.mdss.workflowmanager.service
{
    /// <summary>
    /// Every dependency is checked for null in the field initializers below, and a null one throws
    /// ArgumentNullException.
    /// </summary>
    internal class UpdateScheduledScanCommandHandler(
        IScheduledScanRepository scheduledScanRepository,
        IMediator mediator,
        IEventBusService eventBusService,
        IReadCachedProvider<NewStorage> storageCachedProvider,
        IEventBusTenantProvider eventBusTenantProvider)
        : IRequestHandler<UpdateScheduledScanCommandRequest, UpdateScheduledScanCommandResponse>
    {
        private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        private readonly IScheduledScanRepository _scheduledScanRepository = scheduledScanRepository ?? throw new ArgumentNullException(nameof(scheduledScanRepository));
        private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        private readonly IReadCachedProvider<NewStorage> _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));

        public async Task<UpdateScheduledScanCommandResponse> Handle(UpdateScheduledScanCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var (isValid, response) = await Validate(request, cancellationToken);
            if (!isValid)
            {
                return response;
            }

            // The expression starts as the identity so that each Combine has a base to extend. If
            // a request carries UpdateParameters with neither time set and no DTO, the identity
            // expression is what reaches the repository.
            Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> definitionsCalls = calls => calls;

            if (request.ScheduledScanDto != null)
            {
                // The full schedule DTO is converted and its update definition is combined first.
                // The timestamp definitions are appended after it.
                var scheduledScan = ScanScheduleConverter.Convert(request.ScheduledScanDto);
                definitionsCalls = jalridex.mdcs.common.ExpressionExtensions.Combine(definitionsCalls, ScanScheduleUpdateDefinitions.UpdateScanScheduleUpdateDefinition(scheduledScan));
            }

            if (request.UpdateParameters != null)
            {
                // Only timestamps that have a value are added, so a null LastScanTime or
                // NextScanTime leaves that column out of the update.
                if (request.UpdateParameters.LastScanTime.HasValue)
                {
                    definitionsCalls = jalridex.mdcs.common.ExpressionExtensions.Combine(definitionsCalls, ScanScheduleUpdateDefinitions.ScanScheduleLastScanTime(request.UpdateParameters.LastScanTime.Value));
                }

                if (request.UpdateParameters.NextScanTime.HasValue)
                {
                    definitionsCalls = jalridex.mdcs.common.ExpressionExtensions.Combine(definitionsCalls, ScanScheduleUpdateDefinitions.ScanScheduleNextScanTime(request.UpdateParameters.NextScanTime.Value));
                }
            }

            var isUpdateSuccessful = await _scheduledScanRepository.Update(request.ScheduledScanId, definitionsCalls, cancellationToken);

            // A false result from the repository maps to the same generic error key that
            // validation uses.
            return !isUpdateSuccessful
                ? new UpdateScheduledScanCommandResponse { Result = ResultType.Fail, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" }
                : new UpdateScheduledScanCommandResponse { Result = ResultType.Success };
        }

        /// <summary>
        /// Validate returns (false, response) on the first failing check and (true, null) when
        /// every check passes.
        /// </summary>
        private async Task<(bool isValid, UpdateScheduledScanCommandResponse response)> Validate(UpdateScheduledScanCommandRequest request, CancellationToken cancellationToken)
        {
            // A request with neither a DTO nor update parameters has nothing to change, so it gets
            // the generic error.
            if (request.ScheduledScanDto == null && request.UpdateParameters == null)
            {
                return CreateGenericValidationErrorResponse();
            }

            var existingScanSchedule = await _scheduledScanRepository.GetById(request.ScheduledScanId, cancellationToken);
            if (existingScanSchedule == null)
            {
                return (false, new UpdateScheduledScanCommandResponse
                {
                    Result = ResultType.NotFound,
                    ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCHEDULED_SCAN_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve the Scheduled Scan. It could not be found.",
                });
            }

            // Storage and workflow come from the DTO when it gives them, and otherwise from the
            // stored schedule. For example, a DTO with StorageId "s2" and a null WorkflowId
            // validates storage "s2" against the schedule's existing workflow.
            var workflowScanStartValidation = await _mediator.Send(new WorkflowScanStartValidatorRequest
            {
                StorageId = request.ScheduledScanDto?.StorageId ?? existingScanSchedule.StorageId,
                WorkflowId = request.ScheduledScanDto?.WorkflowId ?? existingScanSchedule.WorkflowId,
            }, cancellationToken);
            // The validator's result, key, message and message parameters are passed through
            // unchanged.
            if (workflowScanStartValidation.Result != ResultType.Success)
            {
                return (false, new UpdateScheduledScanCommandResponse
                {
                    Result = workflowScanStartValidation.Result,
                    ResponseKey = workflowScanStartValidation.ResponseKey,
                    ResponseMessage = workflowScanStartValidation.ResponseMessage,
                    ResponseMessageParams = workflowScanStartValidation.ResponseMessageParams,
                });
            }

            // Checked last, after the workflow validation has succeeded.
            var (isValid, response) = await ValidateStoragePartition(request, existingScanSchedule, workflowScanStartValidation, cancellationToken);
            if (!isValid)
            {
                // The partition check always returns a response when it reports invalid, so the
                // null-forgiving operator holds here.
                return (false, response!);
            }

            return (true, null);
        }

        /// <summary>
        /// Timestamp-only updates skip this check entirely and are treated as valid.
        /// </summary>
        private async Task<(bool isValid, UpdateScheduledScanCommandResponse? response)> ValidateStoragePartition(UpdateScheduledScanCommandRequest request, ScheduledScan existingScanSchedule, WorkflowScanStartValidatorResponse workflowScanStartValidation, CancellationToken cancellationToken)
        {
            if (request.ScheduledScanDto != null)
            {
                // Looks up the storage from the request, falling back to the stored schedule's
                // storage, so the partition is checked against the storage being saved.
                var storageId = request.ScheduledScanDto.StorageId ?? existingScanSchedule.StorageId;
                // When the storage cannot be found in the cache, the generic error is returned
                // instead of a partition-specific message.
                var storage = await GetStorage(storageId, cancellationToken);
                if (storage == null)
                {
                    return CreateGenericValidationErrorResponse();
                }

                // The event is published and its reply awaited. It passes the partition being
                // saved, the storage's protocol type and the current tenant, and it sends an empty
                // list of existing partitions.
                var validatePartitionResponse = await _eventBusService.PublishValidateStoragePartitionEvent(new ValidateStoragePartitionEvent
                {
                    StorageId = storageId,
                    StoragePartition = request.ScheduledScanDto.ScanPartition,
                    ExistingStoragePartitions = [],
                    ProtocolType = storage.StorageType.ProtocolType,
                    TenantId = _eventBusTenantProvider.TenantId,
                }, cancellationToken);

                if (validatePartitionResponse.Result != RpcResponse.ResultType.Success || !validatePartitionResponse.IsValid)
                {
                    // The remote message is shown only when the RPC itself failed and supplied a
                    // non-blank key. A successful RPC that returns IsValid false, or a failure
                    // with a blank key, gets the default invalid-partition message.
                    var showResponse = validatePartitionResponse.Result != RpcResponse.ResultType.Success &&
                           !string.IsNullOrWhiteSpace(validatePartitionResponse.ResponseKey);

                    return (false, new UpdateScheduledScanCommandResponse
                    {
                        Result = ResultType.Fail,
                        ResponseMessage = showResponse ? validatePartitionResponse.ResponseMessage : "Failed to start scan. The storage partition is not valid.",
                        ResponseKey = showResponse ? validatePartitionResponse.ResponseKey : "REST_API_MSG_START_SCAN_FAILED_INVALID_PARTITION",
                    });
                }
            }

            return (true, null);
        }

        /// <summary>
        /// This shared failure tuple is used both when the request has nothing to update and when
        /// the storage is missing.
        /// </summary>
        private static (bool isValid, UpdateScheduledScanCommandResponse response) CreateGenericValidationErrorResponse()
            => (false, new UpdateScheduledScanCommandResponse { Result = ResultType.Fail, ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED", ResponseMessage = "An error occurred" });

        /// <summary>
        /// Storage is read through the cached provider by id. A null result is handled by the
        /// caller.
        /// </summary>
        private async Task<NewStorage> GetStorage(string storageId, CancellationToken cancellationToken)
            => await _storageCachedProvider.GetById(storageId, cancellationToken);
    }
}
