/*
 * Reacts to a remediation-aborted notification by logging which terminal state was reached and
 * recording the file's final status through the completion service. The two cancelled states, scan
 * and remediation, are recorded as cancelled. Every other state, including unrecognized ones, is
 * recorded as failed, and each call asks for notification. If cancellation interrupts the work,
 * the file is recorded as cancelled with CancellationToken.None, so that final write cannot itself
 * be cancelled; any other exception is logged and the file is recorded as failed. The log methods
 * are source-generated from their LoggerMessage attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handler for file termination notifications.
/// This handler processes notifications when a file is terminated
/// It will update the database with final processing status.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal sealed partial class RemediationAbortedNotificationHandler(
    ILogger<RemediationAbortedNotificationHandler> logger,
    IFileProcessingCompletionService fileProcessingCompletionService) : INotificationHandler<RemediationAbortedNotification>
{
    public async Task Handle(RemediationAbortedNotification notification, CancellationToken cancellationToken)
    {
        try
        {
            var fileId = notification.File.Id;
            var scanId = notification.Scan.Id;

            switch (notification.TerminalState)
            {
                case RemediationTerminalState.ScanCancelled:
                    LogScanCancelled(fileId, scanId);
                    break;
                case RemediationTerminalState.RemediationCancelled:
                    LogRemediationCancelled(fileId, scanId);
                    break;
                case RemediationTerminalState.ScanFailed:
                    LogScanFailed(fileId, scanId);
                    break;
                case RemediationTerminalState.RemediationFailed:
                    LogRemediationFailed(fileId, scanId);
                    break;
                // An unrecognized state is logged as a remediation failure, matching the failed
                // branch below that it also falls into.
                default:
                    LogRemediationFailed(fileId, scanId);
                    break;
            }

            // This check, not the switch above, decides the stored outcome; only the two cancelled
            // states map to cancelled.
            if (notification.TerminalState is RemediationTerminalState.ScanCancelled or RemediationTerminalState.RemediationCancelled)
            {
                await fileProcessingCompletionService.UpdateFileWithCancelled(
                    notification.File, notification.Scan, notification.Workflow,
                    shouldNotify: true,
                    cancellationToken);
            }
            else
            {
                await fileProcessingCompletionService.UpdateFileWithFailed(
                    notification.File, notification.Scan, notification.Workflow,
                    shouldNotify: true,
                    cancellationToken);
            }
        }
        catch (OperationCanceledException ex)
        {
            // Ensure this notification is terminal even if cancellation happens during DB update.
            await fileProcessingCompletionService.UpdateFileWithCancelled(
                notification.File, notification.Scan, notification.Workflow,
                shouldNotify: true,
                CancellationToken.None);

            // Logged only after the fallback write returns; if that write throws, the exception
            // propagates out of Handle and this warning is skipped.
            LogOperationCanceled(ex);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Logged before the fallback write, so the original exception is recorded even if that
            // write throws and escapes Handle.
            LogUnhandledException(notification.File.Id, ex);

            // Best-effort terminal fallback. Prefer failed to preserve errors state
            await fileProcessingCompletionService.UpdateFileWithFailed(
                notification.File, notification.Scan, notification.Workflow,
                shouldNotify: true,
                CancellationToken.None);
        }
    }

    /// <summary>
    /// All four terminal-state messages use Information level; only the exception paths use Warning
    /// and Error.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Information, Message = "Scan is cancelled for file {FileId} of scan {ScanId}, updating object as cancelled")]
    private partial void LogScanCancelled(string fileId, string scanId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Scan is failed for file {FileId} of scan {ScanId}, updating object as failed")]
    private partial void LogScanFailed(string fileId, string scanId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Remediation is cancelled for file {FileId} of scan {ScanId}, updating object as cancelled")]
    private partial void LogRemediationCancelled(string fileId, string scanId);

    [LoggerMessage(Level = LogLevel.Information, Message = "Remediation has failed for file {FileId} of scan {ScanId}, updating object as failed")]
    private partial void LogRemediationFailed(string fileId, string scanId);

    /// <summary>
    /// The exception is the only parameter, so the message has no placeholders and the exception is
    /// attached to the log entry.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Operation canceled")]
    private partial void LogOperationCanceled(OperationCanceledException ex);

    [LoggerMessage(Level = LogLevel.Error, Message = "Unhandled exception for file {FileId}")]
    private partial void LogUnhandledException(string fileId, Exception ex);
}
