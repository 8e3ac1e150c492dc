/*
 * Reacts to each remediation completion by deciding whether the file is finished or its next
 * remediation handler should start. Handle first settles special cases: an unscanned file in a
 * sanitization flow is finalized as failed, a file version as available, and a file with no cached
 * remediation actions is skipped as already done. Otherwise ScheduleNextHandlerIfAvailable asks a
 * manager built from the file and workflow for the next handler, and only a RemediationsCompleted
 * result lets Handle mark the file available. When a handler throws RemediationHandlerException, a
 * new notification is published, so this flow repeats through MediatR. Cancellation and other
 * errors end with the file marked cancelled or failed.
 */
using System.Diagnostics.CodeAnalysis;

using MediatR;

using Microsoft.Extensions.Logging;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal sealed partial class RemediationCompletedNotificationHandler : INotificationHandler<RemediationCompletedNotification>
{
    private IMediator _mediator;
    private ILogger<RemediationCompletedNotificationHandler> _logger;
    private readonly IRemediationHandlerManagerFactory _remediationHandlerManagerFactory;
    private readonly IFileProcessingCompletionService _fileProcessingCompletionService;
    private readonly IRemediationStatusCachedProvider _remediationStatusCachedProvider;

    public RemediationCompletedNotificationHandler(
        IRemediationHandlerManagerFactory remediationHandlerManagerFactory,
        IMediator mediator,
        ILogger<RemediationCompletedNotificationHandler> logger,
        IFileProcessingCompletionService fileProcessingCompletionService,
        IRemediationStatusCachedProvider remediationStatusCachedProvider)
    {
        _mediator = mediator;
        _logger = logger;
        _remediationHandlerManagerFactory = remediationHandlerManagerFactory;
        _fileProcessingCompletionService = fileProcessingCompletionService;
        _remediationStatusCachedProvider = remediationStatusCachedProvider;
    }

    /// <summary>
    /// The checks run in a fixed order and each finalizing branch returns at once, so every file
    /// gets at most one terminal update on the paths that do not throw.
    /// </summary>
    public async Task Handle(RemediationCompletedNotification notification, CancellationToken cancellationToken)
    {
        // This runs outside the try, so a token that is already cancelled propagates out without
        // marking the file cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // When a file was not scanned in a sanitization flow,
            // consider the file's evaluation as failed.
            // not every file has scan results
            if (!notification.File.IsScanned() && notification.WorkflowDto.ScanProcessFlow == ScanProcessFlowDto.Sanitization)
            {
                // Existing details are kept, so an earlier error is not overwritten by the generic
                // missing-results exception.
                if (string.IsNullOrWhiteSpace(notification.File.ExceptionDetails))
                {
                    var exception = new ScanResultsMissingException();
                    notification.File.ExceptionDetails = exception.ToString();
                    LogScanResultsMissing(exception);
                }

                // Returning right after this update means no remediation is scheduled for a file
                // that failed evaluation.
                await _fileProcessingCompletionService
                    .UpdateFileWithFailed(notification.File, notification.Scan, notification.WorkflowDto, true, cancellationToken);

                return;
            }

            // This runs after the sanitization check, so a file version without scan results in a
            // sanitization flow is still finalized as failed rather than available.
            if (notification.File is FileVersionDto)
            {
                //do not schedule rem action and stop processing even for file version

                await _fileProcessingCompletionService.UpdateFileWithAvailable(notification.File, notification.Scan, notification.WorkflowDto, false, cancellationToken);
                return;
            }

            // Guard against chain re-entry: if the file has no remediation actions registered in
            // cache, the chain has already completed and its cache was cleaned up. Returning here
            // prevents the chain from restarting on a duplicate completion notification.
            var existingActions = await _remediationStatusCachedProvider.GetAllActions(notification.File.Id, cancellationToken);
            // An empty action list means the chain is already done; continuing would start it
            // again from the beginning.
            if (existingActions.Count == 0)
            {
                LogFileAlreadyCompleted(notification.File.Id);
                return;
            }

            // find next remediation handler
            var nextRemStateResult = await ScheduleNextHandlerIfAvailable(notification, cancellationToken);
            // Pending means a handler is now running and will publish its own completion later;
            // IgnoreRemediate means the file was already finalized inside the scheduler or nothing
            // was scheduled, so either way no available update is made here.
            if (nextRemStateResult is RemediationScheduleState.RemediationPending or RemediationScheduleState.IgnoreRemediate)
            {
                return;
            }

            // notify that file verdict as available
            await _fileProcessingCompletionService
                .UpdateFileWithAvailable(notification.File, notification.Scan, notification.WorkflowDto, true, cancellationToken);

        }
        catch (OperationCanceledException ex)
        {
            // CancellationToken.None is used because the request token is already cancelled and
            // would abort this final update.
            await _fileProcessingCompletionService
                .UpdateFileWithCancelled(notification.File, notification.Scan, notification.WorkflowDto, false, CancellationToken.None);
            LogOperationCanceled(ex);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any non-cancellation failure would otherwise leave the file unfinished.
            // Finalize as Failed.
            LogUnhandledException(notification.File.Id, ex);
            // This branch also catches failures thrown by the update calls inside the try.
            await _fileProcessingCompletionService
                .UpdateFileWithFailed(notification.File, notification.Scan, notification.WorkflowDto, false, cancellationToken);
            return;
        }
    }

    /// <summary>
    /// Returns one of three states: RemediationsCompleted when the manager reports the chain done,
    /// RemediationPending when a handler was started, and IgnoreRemediate otherwise, including
    /// after its own catch blocks have already marked the file cancelled or failed.
    /// </summary>
    private async Task<RemediationScheduleState> ScheduleNextHandlerIfAvailable(RemediationCompletedNotification notification, CancellationToken cancellationToken)
    {
        try
        {
            // A new manager is created per call from the file and workflow, so scheduling depends
            // on the file's current state.
            var remediationHandlerManager = _remediationHandlerManagerFactory.Create(notification.File, notification.WorkflowDto);
            var scheduleResult = await remediationHandlerManager
                .ScheduleNextRemediationHandler(
                    notification.File,
                    notification.Account,
                    notification.Storage,
                    notification.WorkflowDto,
                    notification.Scan,
                    notification.ScanInstanceId,
                    cancellationToken);

            if (scheduleResult.RemediationScheduleState == RemediationScheduleState.RemediationsCompleted)
            {
                return RemediationScheduleState.RemediationsCompleted;
            }

            // If the state is not completed and no handler is returned, control falls through to
            // IgnoreRemediate and Handle returns without touching the file.
            if (scheduleResult.RemediationHandler is not null)
            {
                try
                {
                    await scheduleResult.RemediationHandler.HandleObjectScannedEvent(notification.File,
                        notification.Account,
                        notification.Storage,
                        notification.Scan,
                        cancellationToken);
                }
                catch (RemediationHandlerException ex)
                {
                    LogRemediationHandlerError(ex);
                    // Publishing a completion with the same data treats the failed handler as
                    // finished, so Handle runs again, passes the cache guard if actions remain,
                    // and asks the manager for the next handler.
                    await _mediator.Publish(
                        new RemediationCompletedNotification(
                            notification.File,
                            notification.Storage,
                            notification.Scan,
                            notification.WorkflowDto,
                            notification.Account,
                            notification.ScanInstanceId),
                        cancellationToken);
                }

                // Pending is returned on the error path too, because the republished notification
                // now owns the file's finalization.
                return RemediationScheduleState.RemediationPending;
            }
        }
        catch (OperationCanceledException ex)
        {
            LogOperationCanceled(ex);
            // The first data object from the file's log info is used as the identifier in the log
            // entry.
            var templateLog = notification.File.GetLogInfo();
            var fileId = templateLog.DataObjects[0];
            LogTriggeredActionCancelled(fileId);

            // None is passed so the cancelled status is written even though the request token has
            // been cancelled.
            await _fileProcessingCompletionService
                .UpdateFileWithCancelled(notification.File, notification.Scan, notification.WorkflowDto, true, CancellationToken.None);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            LogScheduleNextHandlerException(notification.File.Id, ex);

            await _fileProcessingCompletionService
                .UpdateFileWithFailed(notification.File, notification.Scan, notification.WorkflowDto, true, cancellationToken);
        }

        // Reached after both catch blocks and when no handler is available; Handle treats it as a
        // signal to stop without a further update.
        return RemediationScheduleState.IgnoreRemediate;
    }

    /// <summary>
    /// The LoggerMessage attribute has the logging source generator provide these partial method
    /// bodies, which write through the _logger field.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Information, Message = "Scan is cancelled, updating object as cancelled")]
    private partial void LogScanCancelled();

    [LoggerMessage(Level = LogLevel.Information, Message = "Scan is failed, updating object as failed")]
    private partial void LogScanFailed();

    [LoggerMessage(Level = LogLevel.Error, Message = "Scan results are missing from the file")]
    private partial void LogScanResultsMissing(Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Remediation handler exception")]
    private partial void LogRemediationHandlerError(Exception ex);

    [LoggerMessage(Level = LogLevel.Information, Message = "Triggered action cancelled for file {FileId}")]
    private partial void LogTriggeredActionCancelled(object fileId);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Operation cancelled")]
    private partial void LogOperationCanceled(OperationCanceledException exception);

    [LoggerMessage(Level = LogLevel.Information, Message = "File {FileId} remediation already completed (no actions in cache). Skipping duplicate completion notification to prevent restarting the chain")]
    private partial void LogFileAlreadyCompleted(string fileId);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception occurred for file {FileId}")]
    private partial void LogUnhandledException(string fileId, Exception exception);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception in ScheduleNextHandlerIfAvailable for file {FileId}")]
    private partial void LogScheduleNextHandlerException(string fileId, Exception exception);
}
