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
        private readonly ICancellationEventHandler _cancellationEventHandler;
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

        public async Task OnStarted(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Subscriptions complete before OnStarted returns, so events can be handled as soon as
            // startup finishes. The three scanned-event priorities share one handler, so priority
            // only affects which subscription delivers the event, not how it is processed.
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
        /// Clears cached remediation state and cancels in-flight work for each listed file. An
        /// empty FilesCancelInformation leaves nothing changed.
        /// </summary>
        private async Task CancelFileEventHandler(
            CancelFileEvent cancelFileEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant is set on the scoped provider before any tenant-bound service is resolved
            // from the scope, so the cache cleanup works against this tenant's data.
            tenantProvider.SetTenantId(cancelFileEvent.TenantId);
            var remediationStatusProvider = scope.ServiceProvider.GetRequiredService<IRemediationStatusCachedProvider>();
            foreach (var fileId in cancelFileEvent.FilesCancelInformation.Select(f => f.FileId))
            {
                await remediationStatusProvider.CleanupFileCache(fileId, cancellationToken);
                // Cache cleanup for a file is awaited before its tokens are removed, and files are
                // processed one at a time in event order.
                _cancellationEventHandler.RemoveAllCtFromCancellationMap(fileId, true);
            }
        }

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
        /// Publishes an auto-analysis object identity for a file that was not scanned. Completion
        /// is always reported through the finally block, even when publishing throws.
        /// </summary>
        internal async Task ObjectNotScannedEventHandler(
            ObjectNotScannedEvent objectNotScannedEvent,
            CancellationToken cancellationToken = default)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var remediationHandlerManagerFactory = scope.ServiceProvider.GetRequiredService<IRemediationHandlerManagerFactory>();
            var rootCompletionService = scope.ServiceProvider.GetRequiredService<IFileProcessingCompletionService>();

            var span = scope.ServiceProvider.GetRequiredService<ITelemetrySpanWrapper>();
            var fileDto = objectNotScannedEvent.File;
            var scan = objectNotScannedEvent.Scan;
            var storage = objectNotScannedEvent.Storage;
            var workflowDto = objectNotScannedEvent.Workflow;
            var account = objectNotScannedEvent.Account;

            // The linked source is registered under both the scan id and the file id, so a
            // stop-scan event or a cancel-file event can cancel this handler. It also stays tied
            // to the bus token.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _cancellationEventHandler.AddCtToCancellationMap(scan.ScanId, cts);
            _cancellationEventHandler.AddCtToCancellationMap(fileDto.FileId, cts);
            // From here on every call uses the linked token, so cancellation through the map
            // reaches the publish and the completion notice.
            cancellationToken = cts.Token;

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(objectNotScannedEvent.TenantId);

            try
            {                     
                await mediator.Publish(new ObjectIdentityCreatedNotification()
                {
                    Account = account,
                    File = fileDto,
                    Scan = scan,
                    Storage = storage,
                    Workflow = workflowDto,
                    Request =  new CreateObjectIdentityRequest()
                    { 
                        ObjectIdentityType = ObjectIdentityType.AutoAnalysis,
                        IdentityActionRemediationType = IdentityActionRemediationType.General,
                        StorageObjectHash = storage?.StorageObjectHash, 
                        StorageId = storage?.Id, 
                        Path = fileDto.Path, 
                        LastModifiedDate = fileDto.LastModified ?? fileDto.Created,
                        FileId = fileDto.FileId,
                    }
                }, cancellationToken);
            }
            catch (Exception exception)
            {
                // Publish failures are logged and swallowed so that the completion notice still
                // runs and the bus does not see an exception.
                LogFailedToExecuteRemediation(exception);
            }
            finally
            {
                // This uses the linked token, so completion reporting is also cancelled when the
                // scan or file is cancelled.
                await rootCompletionService.NotifyCompletedOrExceptionAsync(scan, objectNotScannedEvent.File, cancellationToken, storage);
            }
        }

        /// <summary>
        /// Runs the next remediation step for a scanned file. Only RemovePermanently and Quarantine
        /// policies lead to an action. Every exit path, including early returns, reaches the
        /// completion notice in finally.
        /// </summary>
        internal async Task ObjectScannedEventHandler(
            ObjectScannedEvent objectScannedEvent,
            CancellationToken cancellationToken = default)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var remediationHandlerManagerFactory = scope.ServiceProvider.GetRequiredService<IRemediationHandlerManagerFactory>();
            var rootCompletionService = scope.ServiceProvider.GetRequiredService<IFileProcessingCompletionService>();

            var span = scope.ServiceProvider.GetRequiredService<ITelemetrySpanWrapper>();
            var fileDto = objectScannedEvent.File;
            var scan = objectScannedEvent.Scan;
            var storage = objectScannedEvent.Storage;
            var workflowDto = objectScannedEvent.Workflow;
            var account = objectScannedEvent.Account;

            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _cancellationEventHandler.AddCtToCancellationMap(scan.ScanId, cts);
            _cancellationEventHandler.AddCtToCancellationMap(fileDto.FileId, cts);
            cancellationToken = cts.Token;

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(objectScannedEvent.TenantId);

            try
            {
                // A scan that is stopping or already failed gets an aborted notification instead
                // of any remediation action.
                if (scan.ScanningState == ScanningState.StopRequested || scan.ScanningState == ScanningState.Failed)
                {
                    await HandleScanIsAlreadyCancelledOrFailed(mediator, scan, fileDto, workflowDto);
                    return;
                }

                var handlerManager = remediationHandlerManagerFactory.CreateHandlerManager(scan.Type, workflowDto, scan, RemediationStage.Next);
                var postScanDto = objectScannedEvent.PostScanActionsPolicy;
                // A missing handler manager, a missing policy, or any dismiss action other than
                // RemovePermanently or Quarantine ends the handler with no remediation. Completion
                // is still reported.
                if (handlerManager == null || postScanDto == null || postScanDto.DismissActionType != DismissActionType.RemovePermanently && postScanDto.DismissActionType != DismissActionType.Quarantine)
                {
                    return;
                }

                var scanSource = objectScannedEvent.Source;

                var nextHandler = await handlerManager.ResolveRemediationHandler(objectScannedEvent.FileVerdictStatus, scanSource);
                // No handler for this verdict and source means there is nothing to remediate.
                if (nextHandler == null)
                {
                    return;
                }

                var remediationHandlerData = new NextObjectScannedRemediationHandler
                {
                    ActionCase = nextHandler.ActionCase,
                    FileVerdictStatus = objectScannedEvent.FileVerdictStatus,
                    ScanSource = scanSource,
                    File = fileDto,
                    Storage = storage,
                    Account = objectScannedEvent.Account,
                    Scan = scan,
                    RemediationAttempts = objectScannedEvent.RemediationAttempts,
                    RemediationsProxyEnabled = objectScannedEvent.RemediationsProxyEnabled ?? false,
                    PostScanActionsPolicy = postScanDto,
                    ShouldDeleteEmptyFolder = handlerManager.ShouldDeleteEmptyFolder(postScanDto),
                    IsLastHandler = nextHandler.IsLastHandler,
                    InfectionIdentity = objectScannedEvent.InfectionIdentity,
                    Workflow = workflowDto,
                    DismissActionType = postScanDto.DismissActionType,
                    TriggeredBy = objectScannedEvent.TriggeredBy,
                    TenantId = scan.TenantId,
                    TotalSizeOfTheZipCompressedFile = objectScannedEvent.TotalSizeOfTheZipCompressedFile
                };
                    
                await mediator.Publish(remediationHandlerData, cancellationToken);
            }
            catch (RemediationSkippedException ex)
            {
                LogRemediationHandlerSkipped(objectScannedEvent.File.FileId, ex.SkipReason.ToString(), ex);

                // A skip is reported as its own notification, separate from failures, and carries
                // the skip reason.
                await mediator.Publish(new RemediationSkippedNotification
                {
                    Scan = scan,
                    File = fileDto,
                    Workflow = workflowDto,
                    SkipReason = ex.SkipReason,
                    Exception = ex
                }, cancellationToken);
            }
            catch (RemediationHandlerException ex)
            {
                LogRemediationHandlerException(ex);
                await mediator.Publish(new RemediationExceptionNotification
                {
                    Request = ex.Request,
                    Exception = ex
                }, cancellationToken);
            }
            catch (Exception ex)
            {
                LogUnhandledExceptionDuringRemediation(objectScannedEvent.File.FileId, ex);
                // Unexpected failures carry the file and workflow, because there is no handler
                // request to attach.
                await mediator.Publish(new RemediationExceptionNotification
                {
                    File = fileDto,
                    Workflow = workflowDto,
                    Exception = ex
                }, cancellationToken);
            }
            finally
            {
                await rootCompletionService.NotifyCompletedOrExceptionAsync(scan, objectScannedEvent.File, cancellationToken, storage);
            }
        }

        /// <summary>
        /// StopRequested maps to Stopped, and every other state that reaches here maps to Failed.
        /// The caller only passes StopRequested or Failed.
        /// </summary>
        private static async Task HandleScanIsAlreadyCancelledOrFailed(IMediator mediator, ScanDto scan, FileDto file, WorkflowDto workflowDto)
        {
            var terminalState = scan.ScanningState == ScanningState.StopRequested
                ? RemediationTerminalState.Stopped
                : RemediationTerminalState.Failed;

            // CancellationToken.None keeps the aborted notice from being dropped when the token is
            // cancelled, which is likely for a stopped scan.
            await mediator.Publish(new RemediationAbortedNotification
            {
                File = file,
                Scan = scan,
                Workflow = workflowDto,
                TerminalState = terminalState
            }, CancellationToken.None);
        }

        /// <summary>
        /// This is an RPC-style handler. Success is returned only after the delete request has
        /// finished; if Send throws, the exception propagates and no response is built.
        /// </summary>
        private async Task<DeleteEmptyFoldersRpcResponse> DeleteFoldersHandler(DeleteEmptyFoldersEvent deleteEmptyFoldersEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(deleteEmptyFoldersEvent.TenantId);

            var request = new SendDeleteEmptyFoldersRequest
            {
                Scan = deleteEmptyFoldersEvent.Scan,
                Storage = deleteEmptyFoldersEvent.Storage,
                ShouldDeleteEntries = deleteEmptyFoldersEvent.ShouldDeleteEntries,
            };


            await mediator.Send(request, cancellationToken);
            return new DeleteEmptyFoldersRpcResponse
            {
                Result = RpcResponse.ResultType.Success
            };

        }

        private async Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var scanReadCachedProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<ScanDto>>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(stoppedEvent.TenantId);

            // The lookup goes through a cached provider under the tenant that was just set. An
            // unknown scan is logged and its tokens are left in place.
            var scanTask = await scanReadCachedProvider.GetById(
                stoppedEvent.ScanId,
                cancellationToken);
            if (scanTask == null)
            {
                LogExpectedToFindScan(stoppedEvent.ScanId);
                return;
            }

            // Cancels every in-flight remediation registered under this scan id, for both scanned
            // and not-scanned handlers.
            _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);
        }

        [LoggerMessage(
            Level = LogLevel.Warning,
            Message = "Expected to find scan {ScanId}")]
        partial void LogExpectedToFindScan(string scanId);

        /// <summary>
        /// Synchronous work wrapped in a completed task. The scope is disposed when the method
        /// returns.
        /// </summary>
        private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var scope = _serviceScopeFactory.CreateScope();
            var telemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();
            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            tenantProvider.SetTenantId(request.TenantId);

            // Reconfigure runs while the tenant id is set on the scope's provider.
            telemetryManager.Reconfigure(request.TelemetryConfig);
            return Task.CompletedTask;
        }
    }
}
