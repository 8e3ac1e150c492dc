/*
 * Handles a request to create a real-time process scan for a storage. Handle first runs Validate,
 * which stops at the first failing check and returns a ready-made failure response. Only when
 * every check passes does Handle build an AddScanDto and send it through the mediator as an
 * AddScanCommandRequest. Validate checks, in this order, that the storage exists in the cache,
 * that the event bus accepts the requested partition against those of existing real-time scans on
 * that storage, that the workflow exists, that the workflow may start on this storage, and that
 * any supplied start date is valid.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service
{
    internal class CreateRtpScanCommandHandler : IRequestHandler<CreateRtpScanCommandRequest, CreateRtpScanCommandResponse>
    {
        private readonly IScanRepository _scanRepository;
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;
        private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;

        /// <summary>
        /// All five dependencies are required, so a null argument throws ArgumentNullException at
        /// construction rather than failing later inside Handle.
        /// </summary>
        public CreateRtpScanCommandHandler(
            IScanRepository scanRepository,
            IMediator mediator,
            IEventBusService eventBusService,
            IReadCachedProvider<NewStorage> storageCachedProvider,
            IEventBusTenantProvider eventBusTenantProvider)
        {
            _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _storageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
            _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
        }

        public async Task<CreateRtpScanCommandResponse> Handle(CreateRtpScanCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Validate returns a response object in every case where isValid is false, so the
            // null-forgiving operator on the failure return holds on every path.
            var (isValid, validationResponse) = await Validate(request, cancellationToken);
            if (!isValid)
            {
                return validationResponse!;
            }

            var scanData = CreateRealTimeProcessDto(request);
            // The add command carries the caller's UserInfo. Any non-success result from it
            // collapses into the generic failure below, and its own message and key are dropped.
            var createScanResponse = await _mediator.Send(new AddScanCommandRequest
            {
                Scan = scanData,
                UserInfo = request.UserInfo
            }, cancellationToken);

            if (createScanResponse.Result == HandlerResponse.ResultType.Success)
            {
                return new CreateRtpScanCommandResponse
                {
                    ScanId = createScanResponse.ScanId,
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Successful request",
                    ResponseKey = "REST_API_MSG_SUCCESS"
                };
            }

            return new CreateRtpScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseMessage = "We were unable to create RTP scan.",
                ResponseKey = "REST_API_MSG_CREATE_RTP_SCAN_FAILED"
            };
        }

        private async Task<(bool Validation, CreateRtpScanCommandResponse? Response)> Validate(CreateRtpScanCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A missing storage yields a generic error rather than a not-found message, and no
            // further check runs.
            var storage = await _storageCachedProvider.GetById(request.StorageId, cancellationToken);

            if (storage is null)
            {
                return (false, new CreateRtpScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseMessage = "An error occurred",
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
                });
            }


            // Only real-time scans on the same storage are fetched, so the requested partition is
            // compared only against RTP partitions already used on that storage.
            var filter = new GetScanEventFilter
            {
                StorageId = storage.Id,
                ScanType = [ScanType.RealTimeScan]
            };
            var getScanEventFilterResponse = await _scanRepository.GetByEventFilter(filter, cancellationToken);

            var validateStoragePartitionEvent = new ValidateStoragePartitionEvent
            {
                StorageId = storage.Id,
                StoragePartition = request.ScanPartition,
                ExistingStoragePartitions = getScanEventFilterResponse.Scans.Select(rtp => rtp.ScanPartition).ToList(),
                ProtocolType = storage.StorageType.ProtocolType,
                TenantId = _eventBusTenantProvider.TenantId
            };
            // The partition decision is made remotely over the event bus; this method reads only
            // the RPC result and the IsValid flag.
            var partitionValidationResult = await _eventBusService.PublishValidateStoragePartitionEvent(validateStoragePartitionEvent, cancellationToken);
            // The check passes only when the RPC succeeded and reported the partition valid; a
            // successful RPC with IsValid false is treated as a partition already in use.
            if (!(partitionValidationResult.Result == RpcResponse.ResultType.Success && partitionValidationResult.IsValid))
            {
                // The remote message and key are used only when the RPC itself failed and supplied
                // a non-blank key. For example, Result Success with IsValid false gives the
                // default "scan already exists" text, and a failed RPC with an empty key falls
                // back to that same text.
                var hasCustomMessage = partitionValidationResult.Result != RpcResponse.ResultType.Success &&
                    !string.IsNullOrWhiteSpace(partitionValidationResult.ResponseKey);

                return (false, new CreateRtpScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Failed,
                    ResponseMessage = hasCustomMessage
                        ? partitionValidationResult.ResponseMessage
                        : "We were unable to create RTP scan because scan already exists for storage",
                    ResponseKey = hasCustomMessage
                        ? partitionValidationResult.ResponseKey
                        : "REST_API_MSG_CREATE_RTP_SCAN_FAILED_SCAN_ALREADY_EXISTS"
                });
            }

            var workflowResponse = await _mediator.Send(new GetSingleWorkflowQueryRequest { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = request.WorkflowId } }, cancellationToken);
            // An unsuccessful lookup and a null workflow both map to Invalid rather than Failed,
            // which separates a bad workflow id from the other failures.
            if (workflowResponse.Result != HandlerResponse.ResultType.Success || workflowResponse.Workflow == null)
                return (false, new CreateRtpScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.Invalid,
                    ResponseMessage = "We were unable to create RTP scan because the provided Workflow ID is invalid.",
                    ResponseKey = "REST_API_MSG_CREATE_RTP_SCAN_FAILED_INVALID_SCAN_CONFIGURATION_ID"
                });

            var createRtpConfigValidationResult = await _mediator.Send(new WorkflowScanStartValidatorRequest
            {
                StorageId = request.StorageId,
                WorkflowId = request.WorkflowId
            }, cancellationToken);

            // The validator's own Result, key, message and message parameters are passed through
            // unchanged.
            if (createRtpConfigValidationResult.Result != HandlerResponse.ResultType.Success)
            {
                return (false, new CreateRtpScanCommandResponse
                {
                    Result = createRtpConfigValidationResult.Result,
                    ResponseKey = createRtpConfigValidationResult.ResponseKey,
                    ResponseMessage = createRtpConfigValidationResult.ResponseMessage,
                    ResponseMessageParams = createRtpConfigValidationResult.ResponseMessageParams,
                });
            }

            // The start date is checked only when a scan config was supplied; a non-null result
            // carries the message and key returned to the caller.
            if (request.ScanConfigDto is not null)
            {
                var startDateError = RtpStartDateValidator.ValidateAndNormalizeStartDate(request.ScanConfigDto);
                if (startDateError.HasValue)
                {
                    return (false, new CreateRtpScanCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Failed,
                        ResponseMessage = startDateError.Value.ResponseMessage,
                        ResponseKey = startDateError.Value.ResponseKey
                    });
                }
            }

            return (true, null);
        }

        /// <summary>
        /// Builds the scan to add with fixed real-time defaults: high priority, the current UTC
        /// time as start time, no user or schedule, and the name "Real Time Process" when Name is
        /// null. Only HandlingType is copied from the request's scan config, falling back to the
        /// enum default. The new config always starts with IsEnabled false and StartDate
        /// DateTime.MinValue, whatever start date the request held.
        /// </summary>
        private static AddScanDto CreateRealTimeProcessDto(CreateRtpScanCommandRequest request)
        {
            return new AddScanDto
            {
                StorageId = request.StorageId,
                Name = request.Name ?? "Real Time Process",
                UserId = null,
                ScanScheduleId = null,
                ScanType = ScanType.RealTimeScan,
                StartTime = DateTime.UtcNow,
                Priority = MessagePriority.High,
                ScanPartition = request.ScanPartition,
                AdditionalProperties = request.AdditionalProperties,
                WorkflowId = request.WorkflowId,
                ScanConfigDto = new ScanConfigDto
                {
                    RealTimeScanConfig = new RealTimeScanConfigDto
                    {
                        HandlingType = request.ScanConfigDto?.RealTimeScanConfig?.HandlingType ?? default,
                        IsEnabled = false,
                        StartDate = DateTime.MinValue
                    }
                }
            };
        }
    }
}
