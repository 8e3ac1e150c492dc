/*
 * Declares the handler's log messages as partial methods that the Microsoft.Extensions.Logging
 * source generator implements from their [LoggerMessage] attributes. Each method has a fixed level
 * and a template whose placeholders are filled from its parameters, and Handle calls them for
 * unknown trackers, failures, unknown types, progress and errors.
 */
using Microsoft.Extensions.Logging;

namespace jalridex.mdss.workflowmanager.service;

internal sealed partial class StatisticsOrchestratorEventHandler
{
    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Received acknowledgement for unknown scan {ScanId}")]
    private partial void LogAcknowledgementForUnknownScan(string scanId);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Received statistics acknowledgement for scan {ScanId}, EventType: {EventType}, IsSuccess: {IsSuccess}")]
    private partial void LogAcknowledgementReceived(string scanId, StatisticsEventType eventType, bool isSuccess);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Statistics generation failed for scan {ScanId}, EventType: {EventType}, Error: {ErrorMessage}")]
    private partial void LogStatisticsGenerationFailed(string scanId, StatisticsEventType eventType, string errorMessage);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Unknown StatisticsEventType {EventType} for scan {ScanId}")]
    private partial void LogUnknownEventType(StatisticsEventType eventType, string scanId);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Received both statistics for scan {ScanId}. AcknowledgementCount: {AckCount}")]
    private partial void LogReceivedBothStatistics(string scanId, long ackCount);

    /// <summary>
    /// The "/2" in this template is literal text and is not read from MaxExpectedAcknowledgements,
    /// so both must be changed together.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Waiting for remaining statistics for scan {ScanId}. AcknowledgementCount: {AckCount}/2")]
    private partial void LogWaitingForRemainingStatistics(string scanId, long ackCount);

    /// <summary>
    /// The exception parameter does not appear in the template; the generator passes it to the
    /// logger as the entry's exception, and LogCleanupError below works the same way.
    /// </summary>
    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Error handling statistics acknowledgement for scan {ScanId}")]
    private partial void LogAcknowledgementHandlingError(Exception ex, string scanId);
    [LoggerMessage(
    Level = LogLevel.Warning,
    Message = "Error cleaning up tracker and lock for scan {ScanId}")]
    private partial void LogCleanupError(Exception ex, string scanId);
}
