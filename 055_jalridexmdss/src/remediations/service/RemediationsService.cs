/*
 * Listens on the event bus for remediation work and routes each event to a handler. OnStarted
 * subscribes the handlers; each handler then creates its own dependency-injection scope and sets
 * the event's tenant id on that scope. Scanned and not-scanned object events share one chain: it
 * loads the object's data, registers a cancellation source for the message, scan and file, and
 * then either aborts, marks the file available, or starts the first claiming handler, turning
 * handler failures into completion notifications or a failed file. Stop-scan and cancel-file
 * events cancel those registered sources through the shared cancellation handler, while folder
 * deletion and telemetry reconfiguration are passed to scoped services.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.events;
using jalridex.mdss.database.common;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalridex.mdss.optel;
using jalridex.mdss.remediations;
using jalridex.optel;
using Exception = System.Exception;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace jalridex.mdss.remediations.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
    internal sealed partial class RemediationsService : IRemediationsService
    {
        private readonly ILogger<RemediationsService> logger;
        private readonly IEventBusService _eventBus;
        /// <summary>
        /// Shared by every event this instance handles: the remediation chain registers token
        /// sources here, and the stop-scan and cancel-file handlers remove them.
        /// </summary>
        private readonly ICancellationEventHandler _cancellationEventHandler;
        /// <summary>
        /// Each handler creates its own scope from this, so scoped services such as the tenant
        /// provider are not shared between concurrent events.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public RemediationsService(IEventBusService eventBus,
            ICancellationEventHandler cancellationEventHandler,
            IServiceScopeFactory serviceScopeFactory,
            ILogger<RemediationsService> logger)
        {
            this.logger = logger;
            _eventBus = eventBus;
            _cancellationEventHandler = cancellationEventHandler;
            _serviceScopeFactory = serviceScopeFactory;

        }

        /// <summary>
        /// The high, medium and low scanned-event subscriptions share one handler. If the token is
        /// already cancelled, nothing is subscribed; if a later subscribe call throws, the earlier
        /// subscriptions stay, since nothing here undoes them.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBus.SubscribeToObjectNotScannedEvent(ObjectNotScannedEventHandler, cancellationToken);
            await _eventBus.SubscribeToObjectScannedEventHigh(ObjectScannedEventHandler, cancellationToken);
            await _eventBus.SubscribeToObjectScannedEventMedium(ObjectScannedEventHandler, cancellationToken);
            await _eventBus.SubscribeToObjectScannedEventLow(ObjectScannedEventHandler, cancellationToken);
            await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken);
            await _eventBus.SubscribeToCancelFileEvent(CancelFileEventHandler, cancellationToken);
            await _eventBus.SubscribeToDeleteEmptyFoldersEvent(DeleteFoldersHandler, cancellationToken);
            await _eventBus.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);
        }

        /// <summary>
        /// For each cancelled file, its cached remediation status is cleared first, then the token
        /// sources registered under its file id are removed, which stops a chain still running for
        /// that file.
        /// </summary>
        private async Task CancelFileEventHandler(
            CancelFileEvent cancelFileEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(cancelFileEvent.TenantId);
            var remediationStatusProvider = scope.ServiceProvider.GetRequiredService<IRemediationStatusCachedProvider>();
            // An empty cancel list does nothing; a file id listed twice is processed twice.
            foreach (var fileId in cancelFileEvent.FilesCancelInformation.Select(f => f.FileId))
            {
                await remediationStatusProvider.CleanupFileCache(fileId, cancellationToken);
                _cancellationEventHandler.RemoveAllCtFromCancellationMap(fileId, true);
            }
        }

        /// <summary>
        /// These partial methods are generated by the LoggerMessage source generator; an exception
        /// argument is attached to the log entry rather than formatted into the message text.
        /// </summary>
        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Failed to execute remediation")]
        partial void LogFailedToExecuteRemediation(Exception ex);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Cannot apply remediation actions, the storage type is not enabled")]
        partial void LogStorageTypeNotEnabled();

        [LoggerMessage(
            Level = LogLevel.Warning,
            Message = "Remediation handler skipped for file {FileId}: {SkipReason}")]
        partial void LogRemediationHandlerSkipped(string fileId, string skipReason, RemediationSkippedException ex);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Remediation handler exception")]
        partial void LogRemediationHandlerException(RemediationHandlerException ex);

        [LoggerMessage(
            Level = LogLevel.Error,
            Message = "Unhandled exception during remediation for file {FileId}")]
        partial void LogUnhandledExceptionDuringRemediation(string fileId, Exception ex);

        /// <summary>
        /// Runs the discovered-file remediation chain for an object that was not scanned; the
        /// object's file, scan, storage, account and workflow are loaded by its id.
        /// </summary>
        internal Task ObjectNotScannedEventHandler(
            ObjectNotScannedEvent objectNotScannedEvent,
            CancellationToken cancellationToken = default)
            => RunRemediationChain(objectNotScannedEvent, objectNotScannedEvent.ObjectId, null, cancellationToken);

        /// <summary>
        /// Runs the remediation chain for a scanned file: the first handler that claims the file
        /// starts its actions, and the completions that come back schedule the next handler.
        /// </summary>
        internal Task ObjectScannedEventHandler(
            ObjectScannedEvent objectScannedEvent,
            CancellationToken cancellationToken = default)
            => RunRemediationChain(objectScannedEvent, objectScannedEvent.ObjectId, objectScannedEvent.ScanInstanceId, cancellationToken);

        /// <summary>
        /// scanInstanceId is null for not-scanned objects and is passed on both to the handler
        /// manager and to every completion notification. Data loading and token registration happen
        /// before the try, so an exception there reaches the event bus caller instead of marking
        /// the file failed.
        /// </summary>
        private async Task RunRemediationChain(EventBusInternalMessage message, string objectId, string? scanInstanceId,
            CancellationToken cancellationToken)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var remediationHandlerManagerFactory = scope.ServiceProvider.GetRequiredService<IRemediationHandlerManagerFactory>();
            var rootCompletionService = scope.ServiceProvider.GetRequiredService<IFileProcessingCompletionService>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant id is set on this scope before the data helper is resolved and called.
            tenantProvider.SetTenantId(message.TenantId);

            var (fileDto, scan, storage, account, workflowDto) = await scope.ServiceProvider
                .GetRequiredService<IInitRemediationDataHelper>().InitRemediationData(objectId, cancellationToken);

            // Registered under the scan id and the file id, so a stop-scan event or a cancel-file
            // event can cancel this handler. It also stays tied to the bus token.
            var cts = _cancellationEventHandler.RegisterCancellationTokenSource(message.Id, scan.Id, fileDto.Id, cancellationToken);
            // From here on the linked token replaces the bus token, so every later call, including
            // the handler's own work, sees stop-scan and cancel-file cancellation.
            cancellationToken = cts.Token;

            try
            {
                // A scan that was already stopped or failed gets no remediation; an aborted
                // notification with the matching terminal state is published instead.
                if (scan.ScanningState == ScanningState.StopRequested || scan.ScanningState == ScanningState.Failed)
                {
                    await HandleScanIsAlreadyCancelledOrFailed(mediator, scan, fileDto, workflowDto);
                    return;
                }

                // When the storage's protocol type is disabled, no actions run and the file is
                // marked available straight away.
                if (!EnabledModulesHelper.IsProtocolTypeEnabled(storage.StorageType.ProtocolType))
                {
                    LogStorageTypeNotEnabled();
                    await rootCompletionService.UpdateFileWithAvailable(fileDto, scan, workflowDto, true, cancellationToken);
                    return;
                }

                var handlerManager = remediationHandlerManagerFactory.Create(fileDto, workflowDto);
                // A null result and a result with no handler are treated the same.
                var nextHandler = await handlerManager.ScheduleNextRemediationHandler(fileDto, account, storage, workflowDto, scan, scanInstanceId, cancellationToken);
                // No handler claims the file: nothing to remediate, the file is finished.
                if (nextHandler?.RemediationHandler is null)
                {
                    await rootCompletionService.UpdateFileWithAvailable(fileDto, scan, workflowDto, true, cancellationToken);
                    return;
                }

                await nextHandler.RemediationHandler.HandleObjectScannedEvent(fileDto, account, storage, scan, cancellationToken);
            }
            catch (RemediationSkippedException ex)
            {
                LogRemediationHandlerSkipped(fileDto.Id, ex.SkipReason, ex);
                await mediator.Publish(new RemediationCompletedNotification(fileDto, storage, scan, workflowDto, account, scanInstanceId), cancellationToken);
            }
            catch (RemediationHandlerException ex)
            {
                // The failed handler's actions are marked failed; the chain goes on with the next.
                LogRemediationHandlerException(ex);
                await mediator.Publish(new RemediationCompletedNotification(fileDto, storage, scan, workflowDto, account, scanInstanceId), cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                LogUnhandledExceptionDuringRemediation(fileDto.Id, ex);
                await rootCompletionService.UpdateFileWithFailed(fileDto, scan, workflowDto, true, CancellationToken.None);
            }
        }

        /// <summary>
        /// StopRequested maps to Stopped, and every other state maps to Failed; the caller reaches
        /// this only for StopRequested or Failed. The notification is published with
        /// CancellationToken.None, so it is sent no matter what the caller's token says.
        /// </summary>
        private static async Task HandleScanIsAlreadyCancelledOrFailed(IMediator mediator, ScanDto scan, FileDto file, WorkflowDto workflowDto)
        {
            var terminalState = scan.ScanningState == ScanningState.StopRequested
                ? RemediationTerminalState.Stopped
                : RemediationTerminalState.Failed;

            await mediator.Publish(new RemediationAbortedNotification
            {
                File = file,
                Scan = scan,
                Workflow = workflowDto,
                TerminalState = terminalState
            }, CancellationToken.None);
        }

        /// <summary>
        /// This is an RPC-style handler. The delete request's result is returned once it has
        /// finished; if Send throws, the exception propagates and no response is built.
        /// </summary>
        private async Task<DeleteEmptyFoldersRpcResponse> DeleteFoldersHandler(DeleteEmptyFoldersEvent deleteEmptyFoldersEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // Tenant scoping comes from the event, since the bus handler has no other tenant
            // context.
            tenantProvider.SetTenantId(deleteEmptyFoldersEvent.TenantId);

            var request = new SendDeleteEmptyFoldersRequest
            {
                Scan = deleteEmptyFoldersEvent.Scan,
                Storage = deleteEmptyFoldersEvent.Storage,
                ShouldDeleteEntries = deleteEmptyFoldersEvent.ShouldDeleteEntries,
            };


            var response = await mediator.Send(request, cancellationToken);
            // The mediator's result is cast by numeric value to RpcResponse.ResultType, so the two
            // enums must keep matching member values.
            return new DeleteEmptyFoldersRpcResponse
            {
                Result = (RpcResponse.ResultType)response.Result
            };

        }

        /// <summary>
        /// The scan is loaded only to confirm that it exists for this tenant. When the lookup
        /// returns null, a warning is logged and nothing is cancelled.
        /// </summary>
        private async Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var scanReadCachedProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<ScanDto>>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(stoppedEvent.TenantId);

            var scanTask = await scanReadCachedProvider.GetById(
                stoppedEvent.ScanId,
                cancellationToken);
            if (scanTask == null)
            {
                LogExpectedToFindScan(stoppedEvent.ScanId);
                return;
            }

            // Every token source registered under the scan id is removed, which stops the chains
            // for all of that scan's files at once.
            _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);
        }

        [LoggerMessage(
            Level = LogLevel.Warning,
            Message = "Expected to find scan {ScanId}")]
        partial void LogExpectedToFindScan(string scanId);

        /// <summary>
        /// Runs synchronously and returns a completed task; the scope is disposed before the task
        /// is returned, so Reconfigure must finish its use of scoped services inside this call.
        /// </summary>
        private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var telemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(request.TenantId);

            telemetryManager.Reconfigure(request.TelemetryConfig);
            return Task.CompletedTask;
        }
    }
}
