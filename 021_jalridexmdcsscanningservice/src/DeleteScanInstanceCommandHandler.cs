/*
 * Deletes a scan instance through two MediatR requests that share one delete routine. The
 * DeleteScanInstanceCommandRequest path loads the instance and asks the mediator for its scan
 * pool. It refuses the delete when that pool reports exactly one instance. Otherwise it hands off
 * to the DeleteInstanceRequest overload and records the outcome with the instance log service. The
 * DeleteInstanceRequest path has no last-instance check and writes no audit entry: it removes the
 * row, invalidates the cached instance and pool, and publishes a pool Update refresh event. Scan
 * pool deletion sends this request for each of a pool's instances.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal partial class DeleteScanInstanceCommandHandler : IRequestHandler<DeleteScanInstanceCommandRequest, DeleteScanInstanceCommandResponse>,
                                                            IRequestHandler<DeleteInstanceRequest, DeleteScanInstanceCommandResponse>
    {
        private readonly IScanInstanceRepository _scanInstanceRepository;
        private readonly IMediator _mediator;
        private readonly IScanInstanceLogService _scanInstanceLogService;
        private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;
        private readonly ICachedProvider<ScanInstanceDto> _scanInstanceCachedProvider;
        private readonly ICachedProvider<ScanPoolDto> _scanPoolCachedProvider;
        /// <summary>
        /// The logging source generator picks up this ILogger field to implement the instance
        /// partial Log methods below, which take no logger parameter.
        /// </summary>
        private readonly ILogger<DeleteScanInstanceCommandHandler> _logger;

        /// <summary>
        /// Each partial Log method is generated from its attribute, and each placeholder in Message
        /// binds by name to the parameter of the same name.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Warning, Message = "Scan instance with ID {ScanInstanceId} not found")]
        private partial void LogScanInstanceNotFound(string scanInstanceId);

        [LoggerMessage(Level = LogLevel.Warning, Message = "Cannot delete scan instance {ScanInstanceId}: it is the last instance in scan pool {ScanPoolId}")]
        private partial void LogDeleteFailedLastInstance(string scanInstanceId, string scanPoolId);

        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to delete scan instance {ScanInstanceId}")]
        private partial void LogDeleteFailed(string scanInstanceId);

        public DeleteScanInstanceCommandHandler(IScanInstanceRepository scanInstanceRepository, IMediator mediator, IScanInstanceLogService scanInstanceLogService, 
                                                        IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher, ICachedProvider<ScanInstanceDto> scanInstanceCachedProvider,
                                                        ICachedProvider<ScanPoolDto> scanPoolCachedProvider,  ILogger<DeleteScanInstanceCommandHandler>  logger)
        {
            _scanInstanceCachedProvider = scanInstanceCachedProvider;
            _scanPoolCachedProvider = scanPoolCachedProvider;
            _logger = logger;
            // Core collaborators fail fast with ArgumentNullException at construction, while the
            // two cache providers and the logger above are stored as given.
            _scanInstanceRepository = scanInstanceRepository ?? throw new ArgumentNullException(nameof(scanInstanceRepository));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _scanInstanceLogService = scanInstanceLogService ?? throw new ArgumentNullException(nameof(scanInstanceLogService));
            _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));
        }

        /// <summary>
        /// Runs in this order: cancellation check, existence check, last-instance guard plus
        /// delete, then audit. A missing instance returns NotFound before the audit call, so it
        /// leaves no audit entry.
        /// </summary>
        public async Task<DeleteScanInstanceCommandResponse> Handle(DeleteScanInstanceCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var scanInstance = await _scanInstanceRepository.GetById(request.ScanInstanceId, cancellationToken);

            if (scanInstance == null)
            {
                LogScanInstanceNotFound(request.ScanInstanceId);
                return GetNotFoundResponse();
            }

            // Holds either the last-in-pool Fail response or whatever the DeleteInstanceRequest
            // overload returned: Success, NotFound or a repository Fail.
            var executeResponse = await CheckLastInstanceFromPoolAndDelete(request, scanInstance, cancellationToken);

            // The audit call receives the whole response, so refused and failed deletes are
            // recorded as well as successful ones. The instance passed is the one loaded before
            // removal.
            await _scanInstanceLogService.LogAction(scanInstance, ScanInstanceLogAction.Delete, executeResponse, request.UserInfo, cancellationToken);

            return executeResponse;
        }

        /// <summary>
        /// Performs a bare delete with no pool-size guard and no audit logging. The guarded
        /// overload below calls it directly, and scan pool deletion reaches it through the
        /// mediator. Unlike the other overload, it does not check cancellation up front and does
        /// not log the not-found case.
        /// </summary>
        public async Task<DeleteScanInstanceCommandResponse> Handle(DeleteInstanceRequest request, CancellationToken cancellationToken)
        {
            var scanInstance = await _scanInstanceRepository.GetById(request.ScanInstanceId, cancellationToken);

            if (scanInstance == null)
            {
                return GetNotFoundResponse();
            }

            // The repository reports failure as false, in which case caches and subscribers are
            // left untouched.
            if (!await _scanInstanceRepository.Delete(request.ScanInstanceId, cancellationToken))
            {
                LogDeleteFailed(request.ScanInstanceId);
                return new DeleteScanInstanceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseMessage = "An error occurred",
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
                };
            }

            // Cache invalidation and the refresh event run only for a delete the repository
            // confirmed. The pool entry is invalidated as well as the instance entry, because the
            // pool changed too.
            await _scanInstanceCachedProvider.InvalidateEntry(scanInstance.Id, cancellationToken);
            await _scanPoolCachedProvider.InvalidateEntry(scanInstance.ScanPoolId, cancellationToken);
            // The action type is Update rather than Delete because the pool survives and only its
            // set of instances changed.
            await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanInstance.ScanPoolId, ScanPoolActionType.Update, cancellationToken);

            return new DeleteScanInstanceCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }

        /// <summary>
        /// Asks the mediator for the owning pool and blocks the delete when that pool holds exactly
        /// one instance. For example, with 2 instances Count() is 2 and the delete proceeds, but
        /// with 1 the method returns Fail with the last-in-pool key.
        /// </summary>
        private async Task<DeleteScanInstanceCommandResponse> CheckLastInstanceFromPoolAndDelete(DeleteScanInstanceCommandRequest request, ScanInstance scanInstance, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var serviceRequest = new GetSingleScanPoolQueryRequest
            {
                SingleScanPoolFilter = new SingleScanPoolFilter
                {
                    ScanPoolId = scanInstance.ScanPoolId
                }
            };

            var response = await _mediator.Send(serviceRequest, cancellationToken);
            
            // If the pool query is not Success or returns no pool, the guard does not apply and
            // the delete goes ahead. A count of 0 also passes the guard.
            if (response?.Result == HandlerResponse.ResultType.Success && response.ScanPool != null && response.ScanPool.ScanInstances.Count() == 1)
            {
                LogDeleteFailedLastInstance(scanInstance.Id, scanInstance.ScanPoolId);
                return new DeleteScanInstanceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseMessage = "We were unable to delete the provided Scan Instance because it is the last one in the Scan Pool.",
                    ResponseKey = "REST_API_MSG_DELETE_SCAN_INSTANCE_FAILED_LAST_IN_SCAN_POOL"
                };
            }

            // Calls the other Handle overload directly rather than through the mediator, carrying
            // the user info along. It can still return NotFound if the instance disappears between
            // the two lookups.
            return await Handle(new DeleteInstanceRequest()
            {
                UserInfo = request.UserInfo,
                ScanInstanceId = request.ScanInstanceId
            }, cancellationToken);

        }

        /// <summary>
        /// Both overloads share this so the NotFound message and key stay identical.
        /// </summary>
        private static DeleteScanInstanceCommandResponse GetNotFoundResponse() => new DeleteScanInstanceCommandResponse
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = "We were unable to retrieve the Scan Instance. It could not be found.",
            ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND"
        };
    }
}
