/*
 * Imports one scan pool from a request: Handle converts the incoming pool, runs Execute, and then
 * records the outcome through the scan pool log service, whether it succeeded or failed. Execute
 * loads the existing pools once and passes that list to the default-pool path and to the
 * duplicate-id and name checks. When the imported pool is a default and another pool of the same
 * type is currently the default, the old pool's scan instances are moved to the new pool first.
 * The new pool is then added, and only after that is the old pool deleted; any failure moves the
 * instances back. Each successful add publishes a refresh event carrying the new pool's id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;

namespace jalridex.mdcs.scanning.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal partial class ImportScanPoolCommandHandler : IRequestHandler<ImportScanPoolCommandRequest, ImportScanPoolCommandResponse>
    {
        /// <summary>
        /// Not read directly; the generated LoggerMessage methods below write through this logger.
        /// </summary>
        private ILogger<ImportScanPoolCommandHandler> _logger;

        private readonly IScanPoolRepository _scanPoolRepository;
        private readonly IScanInstanceRepository _scanInstanceRepository;
        private readonly IScanPoolLogService _scanPoolLogService;
        private readonly IRefreshScanPoolEventPublisher _refreshScanPoolEventPublisher;

        [LoggerMessage(Level = LogLevel.Warning, Message = "Scan pool with ID {ScanPoolId} already exists, import skipped")]
        private partial void LogAlreadyExists(string scanPoolId);

        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to add scan pool {ScanPoolId} during import")]
        private partial void LogImportFailed(string scanPoolId);

        [LoggerMessage(Level = LogLevel.Error, Message = "Failed to remap scan instances from old pool {OldScanPoolId} to new pool {ScanPoolId}")]
        private partial void LogRemapFailed(string scanPoolId, string oldScanPoolId);

        [LoggerMessage(Level = LogLevel.Error, Message = "Exception while remapping scan instances for import of pool {ScanPoolId}")]
        private partial void LogRemapException(Exception ex, string scanPoolId);

        public ImportScanPoolCommandHandler(IScanPoolRepository scanPoolRepository,
            IScanInstanceRepository scanInstanceRepository,
            IScanPoolLogService scanPoolLogService,
            IRefreshScanPoolEventPublisher refreshScanPoolEventPublisher,
            ILogger<ImportScanPoolCommandHandler> logger)
        {
            _logger = logger;
            // Each dependency except the logger is required; a null one throws at construction.
            _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
            _scanInstanceRepository = scanInstanceRepository ?? throw new ArgumentNullException(nameof(scanInstanceRepository));
            _scanPoolLogService = scanPoolLogService ?? throw new ArgumentNullException(nameof(scanPoolLogService));
            _refreshScanPoolEventPublisher = refreshScanPoolEventPublisher ?? throw new ArgumentNullException(nameof(refreshScanPoolEventPublisher));

        }

        public async Task<ImportScanPoolCommandResponse> Handle(ImportScanPoolCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var scanPool = ScanPoolConverter.Convert(request.ScanPool);

            var executeResponse = await Execute(scanPool, cancellationToken);
            // The log entry is written for both success and error responses; if Execute throws,
            // nothing is logged.
            await _scanPoolLogService.LogAction(scanPool, ScanPoolLogAction.Import, executeResponse, request.UserInfo, cancellationToken);

            return executeResponse;
        }

        private async Task<ImportScanPoolCommandResponse> Execute(ScanPool scanPool, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Materialised once, so the default check, the id check and the rename all see the
            // same snapshot.
            var existingScanPools = (await _scanPoolRepository.GetAll(cancellationToken)).ToList();

            // Handle default scan pool separately
            if (scanPool.IsDefault)
            {
                var defaultPoolResponse = await HandleDefaultScanPool(scanPool, existingScanPools, cancellationToken);
                // A null response means there is no other default to replace, so the import
                // continues as a normal one. A non-null response is returned directly, so the id
                // check and rename below don't run for a replaced default. For example, importing
                // default pool B while A is the default of the same type is handled entirely
                // there. If the existing default has the same id as the import, null comes back
                // and the id check below rejects it.
                if (defaultPoolResponse != null) return defaultPoolResponse;
            }

            // If the scan pool already exists in the DB, skip the import
            if (existingScanPools.Exists(e => string.Equals(e.Id, scanPool.Id, StringComparison.Ordinal)))
            {
                LogAlreadyExists(scanPool.Id);
                return new ImportScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_POOL_FAILED",
                    ResponseMessage = "We were unable to import the requested Scan Pool.",
                };
            }

            // Rename if there's a name conflict
            scanPool.RenamePoolIfItExists(existingScanPools);

            return await AddValidScanPool(scanPool, cancellationToken);
        }

        private async Task<ImportScanPoolCommandResponse> AddValidScanPool(ScanPool scanPool, CancellationToken cancellationToken)
        {
            // Add reports failure by returning false; no refresh event is published in that case.
            if (!await _scanPoolRepository.Add(scanPool, cancellationToken))
            {
                LogImportFailed(scanPool.Id);
                return new ImportScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "We were unable to import the requested Scan Pool.",
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_POOL_FAILED",
                };
            }

            // Published only after the pool is stored, with the pool's id and the Add action.
            await _refreshScanPoolEventPublisher.PublishRefreshScanPoolEvent(scanPool.Id, ScanPoolActionType.Add, cancellationToken);

            return new ImportScanPoolCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS",
                ImportedScanPoolId = scanPool.Id
            };
        }

        private async Task<ImportScanPoolCommandResponse> HandleDefaultScanPool(
            ScanPool scanPool,
            IEnumerable<ScanPool> existingScanPools,
            CancellationToken cancellationToken)
        {
            // Only a default of the same ScanPoolType counts, and the first match is taken.
            var oldPool = existingScanPools
                .FirstOrDefault(e => e.IsDefault && e.ScanPoolType == scanPool.ScanPoolType);

            if (oldPool == null || oldPool.Id == scanPool.Id)
            {
                return null; // No old pool to replace — proceed with a normal import
            }

            // This snapshot is taken before remapping and is used below to move these instances
            // back if the add fails; RemapScanInstances reads the list again itself.
            var remappedInstances = (await _scanInstanceRepository.GetAllByScanPoolId(oldPool.Id, cancellationToken)).ToList();
            var remapResult = await RemapScanInstances(scanPool, oldPool, cancellationToken);
            // A non-null result is the remap error, returned after the instances have already been
            // restored.
            if (remapResult != null) return remapResult;

            // Stays null if AddValidScanPool throws, which the finally block treats as a failure
            // before the exception propagates.
            ImportScanPoolCommandResponse addResponse = null;
            try
            {
                addResponse = await AddValidScanPool(scanPool, cancellationToken);
            }
            finally
            {
                // When the new pool could not be stored, its instances go back to the old default,
                // which is kept.
                if (addResponse?.Result != HandlerResponse.ResultType.Success)
                {
                    foreach (var scanInstance in remappedInstances)
                    {
                        // CancellationToken.None keeps the rollback from being skipped when the
                        // request has been cancelled.
                        await _scanInstanceRepository.Update(scanInstance.Id,
                            setters => setters.SetProperty(i => i.ScanPoolId, oldPool.Id), CancellationToken.None);
                    }
                }
            }

            // Removal happens only after every instance moved and the new pool is stored, so no
            // instance is left on a deleted pool; its return value is not checked.
            if (addResponse.Result == HandlerResponse.ResultType.Success)
            {
                await _scanPoolRepository.Delete(oldPool.Id, cancellationToken);
            }
            return addResponse;
        }

        private async Task<ImportScanPoolCommandResponse> RemapScanInstances(ScanPool scanPool, ScanPool oldPool, CancellationToken cancellationToken)
        {
            // The instances on the old pool at this moment are the ones that get moved and, on
            // failure, restored.
            var scanInstances = (await _scanInstanceRepository.GetAllByScanPoolId(oldPool.Id, cancellationToken)).ToList();
            // Select is lazy: the updates start when Task.WhenAll enumerates remapTasks, and each
            // one yields whether its update succeeded.
            var remapTasks = scanInstances
                .Select(async scanInstance =>
                {
                    return await _scanInstanceRepository.Update(scanInstance.Id,
                        setters => setters.SetProperty(i => i.ScanPoolId, scanPool.Id), cancellationToken);
                });

            // Sets every listed instance back to the old pool one at a time, including ones whose
            // update failed, without the request's cancellation token.
            async Task RestoreScanInstances()
            {
                foreach (var instance in scanInstances)
                {
                    await _scanInstanceRepository.Update(instance.Id,
                        setters => setters.SetProperty(i => i.ScanPoolId, oldPool.Id), CancellationToken.None);
                }
            }

            try
            {
                // Updates run concurrently; on a partial failure the instances are moved back to
                // the old pool, which is kept, and the new one is never added.
                var remapResults = await Task.WhenAll(remapTasks);
                // One false result is enough: with three instances returning true, false and true,
                // all three are set back to the old pool.
                if (remapResults.Any(r => !r))
                {
                    LogRemapFailed(scanPool.Id, oldPool.Id);
                    await RestoreScanInstances();
                    return new ImportScanPoolCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Error,
                        ResponseMessage = "We were unable to import the requested Scan Pool.",
                        ResponseKey = "REST_API_MSG_IMPORT_SCAN_POOL_FAILED",
                    };
                }
            }
            catch (Exception ex)
            {
                // Task.WhenAll rethrows a fault from the updates, and the restore still covers
                // every listed instance.
                LogRemapException(ex, scanPool.Id);
                await RestoreScanInstances();
                return new ImportScanPoolCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "We were unable to import the requested Scan Pool.",
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_POOL_FAILED",
                };
            }

            // Null tells HandleDefaultScanPool that every instance now points at the new pool and
            // the add can proceed.
            return null;
        }
    }
}
