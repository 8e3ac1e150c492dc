/*
 * Deletes a scan pool on request, refusing the default pool. After loading the pool, it queries
 * the pool's scan instances through the mediator and sends a DeleteInstanceRequest for each. That
 * request skips the last-instance guard, so the pool can be fully emptied. It then deletes the
 * pool itself, invalidates its cache entry and publishes a Delete refresh event. The outcome of
 * Execute, including refusals and failures, is written through the pool log service, but a missing
 * pool returns NotFound without an audit entry.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal partial class DeleteScanPoolCommandHandler : IRequestHandler<DeleteScanPoolCommandRequest, DeleteScanPoolCommandResponse>
    {
        private readonly IScanPoolRepository _scanPoolRepository;
        private readonly IMediator _mediator;
        private readonly IScanPoolLogService _scanPoolLogService;
        private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;
        private readonly ICachedProvider<ScanPoolDto> _scanPoolCachedProvider;
        /// <summary>
        /// The source-generated Log methods below write through this ILogger field.
        /// </summary>
        private readonly ILogger<DeleteScanPoolCommandHandler> _logger;

        [LoggerMessage(Level = LogLevel.Warning, Message = "Scan pool with ID {ScanPoolId} not found")]
        private partial void LogScanPoolNotFound(string scanPoolId);

        [LoggerMessage(Level = LogLevel.Warning, Message = "Cannot delete default scan pool {ScanPoolId}")]
        private partial void LogDeleteFailedDefault(string scanPoolId);

        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to delete scan pool {ScanPoolId}")]
        private partial void LogDeleteFailed(string scanPoolId);

        public DeleteScanPoolCommandHandler(IScanPoolRepository scanPoolRepository, IMediator mediator, IScanPoolLogService scanPoolLogService,
                                                IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher, ICachedProvider<ScanPoolDto> scanPoolCachedProvider,
                                                ILogger<DeleteScanPoolCommandHandler> logger)
        {
            _scanPoolCachedProvider = scanPoolCachedProvider;
            _logger = logger;
            // Core collaborators fail fast with ArgumentNullException, while the cache provider
            // and logger are stored as given.
            _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _scanPoolLogService = scanPoolLogService ?? throw new ArgumentNullException(nameof(scanPoolLogService));
            _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));
        }

        /// <summary>
        /// Runs in this order: cancellation check, load, Execute, audit. The default-pool refusal
        /// happens inside Execute, so it is still audited.
        /// </summary>
        public async Task<DeleteScanPoolCommandResponse> Handle(DeleteScanPoolCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var scanPool = await _scanPoolRepository.GetById(request.ScanPoolId, cancellationToken);

            if (scanPool == null)
            {
                LogScanPoolNotFound(request.ScanPoolId);
                return new DeleteScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "We were unable to retrieve the Scan Pool. It could not be found.",
                    ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND"
                };
            }

            var executeResponse = await Execute(request, scanPool, cancellationToken);

            // The audit entry receives the pool as loaded before deletion, together with the final
            // response.
            await _scanPoolLogService.LogAction(scanPool, ScanPoolLogAction.Delete, executeResponse, request.UserInfo, cancellationToken);

            return executeResponse;
        }

        private async Task<DeleteScanPoolCommandResponse> Execute(DeleteScanPoolCommandRequest request, ScanPool scanPool, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The default check runs before any instance is touched, so a refused request leaves
            // the pool and its instances intact.
            if (scanPool.IsDefault)
            {
                LogDeleteFailedDefault(scanPool.Id);
                return new DeleteScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseMessage = "We were unable to delete the requested Scan Pool because it is the default one.",
                    ResponseKey = "REST_API_MSG_DELETE_SCAN_POOL_FAILED_DEFAULT"
                };
            }

            // Builds a read query filtered by this pool's Id, which returns the instances to
            // remove before the pool itself.
            var updateScanInstancesRequest = new GetMultipleScanInstancesQueryRequest()
            {
                MultipleScanInstancesFilter = new MultipleScanInstancesFilter()
                {
                    ScanPoolId = scanPool.Id
                }
            };

            var getScanInstancesQueryResponse = await _mediator.Send(updateScanInstancesRequest, cancellationToken);

            // A null instance list means no instance deletes are sent, and the pool delete still
            // proceeds. Each instance delete is awaited one after another, and its response is not
            // inspected, so an instance that fails to delete does not stop the pool delete. Each
            // successful instance delete also invalidates its own cache entries and publishes an
            // Update event for this pool before the final Delete event.
            if(getScanInstancesQueryResponse.ScanInstances != null)
            {
                foreach (var scanInstance in getScanInstancesQueryResponse.ScanInstances)
                {
                    var deleteScanInstanceCommandRequest = new DeleteInstanceRequest()
                    {
                        ScanInstanceId = scanInstance.Id,
                        UserInfo = request.UserInfo
                    };

                    await _mediator.Send(deleteScanInstanceCommandRequest, cancellationToken);
                }
            }


            // This runs after the instance deletes, so a false here returns Fail with the
            // instances already removed.
            if (!await _scanPoolRepository.Delete(request.ScanPoolId, cancellationToken))
            {
                LogDeleteFailed(request.ScanPoolId);
                return new DeleteScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseMessage = "An error occurred",
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
                };
            }

            // Runs only after a confirmed pool delete. The Delete action type tells subscribers
            // that the pool itself is gone, unlike the Update sent for each instance.
            await _scanPoolCachedProvider.InvalidateEntry(request.ScanPoolId, cancellationToken);
            await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanPool.Id, ScanPoolActionType.Delete, cancellationToken);

            return new DeleteScanPoolCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
    }
}
