/*
 * Imports a scan instance supplied in a request. The request's DTO is converted to a domain
 * ScanInstance, and the import is rejected if an instance with the same Id already exists.
 * Otherwise the instance is validated through a mediator request and then added to the repository.
 * On success only the owning pool's cache entry is invalidated and a pool Update refresh event is
 * published, since the pool gains a member. Every outcome of Execute, success or failure, is
 * written to the instance log with the Import action.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal partial class ImportScanInstanceCommandHandler : IRequestHandler<ImportScanInstanceCommandRequest, ImportScanInstanceCommandResponse>
    {
        private readonly IScanInstanceRepository _scanInstanceRepository;
        private readonly IScanInstanceLogService _scanInstanceLogService;
        private readonly IMediator _mediator;
        private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;
        private readonly ICachedProvider<ScanPoolDto> _scanPoolCachedProvider;
        /// <summary>
        /// The source-generated Log methods below write through this ILogger field.
        /// </summary>
        private readonly ILogger<ImportScanInstanceCommandHandler> _logger;

        [LoggerMessage(Level = LogLevel.Warning, Message = "Scan instance with ID {ScanInstanceId} already exists, import skipped")]
        private partial void LogAlreadyExists(string scanInstanceId);

        [LoggerMessage(Level = LogLevel.Warning, Message = "Scan instance import validation failed")]
        private partial void LogImportValidationFailed();

        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to import scan instance")]
        private partial void LogImportFailed();

        public ImportScanInstanceCommandHandler(IScanInstanceRepository scanInstanceRepository, IScanInstanceLogService scanInstanceLogService, IMediator mediator,
                                                        IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher, ICachedProvider<ScanPoolDto> scanPoolCachedProvider,
                                                        ILogger<ImportScanInstanceCommandHandler> logger)
        {
            _scanPoolCachedProvider = scanPoolCachedProvider;
            _logger = logger;
            // Core collaborators fail fast with ArgumentNullException, while the cache provider
            // and logger are stored as given.
            _scanInstanceRepository = scanInstanceRepository ?? throw new ArgumentNullException(nameof(scanInstanceRepository));
            _scanInstanceLogService = scanInstanceLogService ?? throw new ArgumentNullException(nameof(scanInstanceLogService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));
        }

        public async Task<ImportScanInstanceCommandResponse> Handle(ImportScanInstanceCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Conversion happens before Execute, so the audit entry has an instance to record even
            // when the import is refused.
            var scanInstance = ScanInstanceConverter.Convert(request.ScanInstance);

            var executeResponse = await Execute(scanInstance, cancellationToken);

            // The audit records the converted instance, not the one the validator returned.
            await _scanInstanceLogService.LogAction(scanInstance, ScanInstanceLogAction.Import, executeResponse, request.UserInfo, cancellationToken);

            return executeResponse;
        }

        private async Task<ImportScanInstanceCommandResponse> Execute(ScanInstance scanInstance, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // An existing instance with the same Id makes the import Fail with the same key and
            // message as a repository add failure. The two cases differ only in the warning log.
            var existingInstance = await _scanInstanceRepository.GetById(scanInstance.Id, cancellationToken);

            if (existingInstance != null)
            {
                LogAlreadyExists(scanInstance.Id);
                return new ImportScanInstanceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_INSTANCE_FAILED",
                    ResponseMessage = "We were unable to import the requested Scan Instance."
                };
            }

            // Validation is delegated through the mediator, and its response carries the instance
            // to store.
            var validationResponse = await _mediator.Send(new ScanInstanceImportValidatorRequest
            {
                ScanInstance = scanInstance
            }, cancellationToken);

            // On failure the validator's own Result, key and message are passed back unchanged, so
            // the caller sees the validation reason rather than a generic import error.
            if (validationResponse.Result != HandlerResponse.ResultType.Success || validationResponse.ScanInstance == null)
            {
                LogImportValidationFailed();
                return new ImportScanInstanceCommandResponse
                {
                    Result = validationResponse.Result,
                    ResponseKey = validationResponse.ResponseKey,
                    ResponseMessage = validationResponse.ResponseMessage
                };
            }

            // Stores the validator's instance, which may differ from the converted one.
            if (!await _scanInstanceRepository.Add(validationResponse.ScanInstance, cancellationToken))
            {
                LogImportFailed();
                return new ImportScanInstanceCommandResponse
                {
                    Result = HandlerResponse.ResultType.Fail,
                    ResponseMessage = "We were unable to import the requested Scan Instance.",
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_INSTANCE_FAILED"
                };
            }

            // The cache invalidation and event use the converted instance's ScanPoolId and run
            // only after a successful add. Only the pool entry is invalidated; no instance cache
            // entry is touched.
            await _scanPoolCachedProvider.InvalidateEntry(scanInstance.ScanPoolId, cancellationToken);
            await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanInstance.ScanPoolId, ScanPoolActionType.Update, cancellationToken);

            return new ImportScanInstanceCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
    }
}
