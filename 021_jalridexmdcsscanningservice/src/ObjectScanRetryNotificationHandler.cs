/*
 * Handles a MediatR notification raised after a file scan fails, and uses the event's retry count
 * to choose between retrying and giving up. Below the configured limit, it raises the count and
 * clears any cached scan and upload progress. It then waits a configured number of seconds and
 * either republishes the ready-for-scan event or, for a CoreScanException, publishes a
 * scan-instance-unavailable event. At or above the limit, it records the exception on the file and
 * in the write-through cache, writes a failed-scan process log, publishes an object-scanned event
 * and logs an error.
 */
using System.Diagnostics;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdcs.logging.client;
using Serilog;
using Log = Serilog.Log;

namespace jalridex.mdcs.scanning.service;

internal sealed class ObjectScanRetryNotificationHandler(
    IWriteThroughCachedProvider<FileDto> fileCachedProvider,
    IEventBusService eventBusService,
    IProcessLogService processLogService,
    ITraceService traceService,
    IEventBusTenantProvider eventBusTenantProvider)
    : INotificationHandler<ObjectScanRetryNotificationRequest>
{
    /// <summary>
    /// Holds the same event bus instance as _eventBusService but has no null check; the retry
    /// branch publishes through this field.
    /// </summary>
    private IEventBusService _eventBus = eventBusService;

    private ITraceService _traceService = traceService;
    private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
    private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    private readonly IProcessLogService _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));

    public async Task Handle(ObjectScanRetryNotificationRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("ScanEventHandler", ActivityKind.Server);

        // The log info is built before branching because both the error and the retry messages
        // join these four templates and their data objects in the same order.
        var objectLogData = request.ScanningData.File.GetLogInfo();
        var scanLogData = request.ScanningData.Scan.GetLogInfo();
        var storageLogData = request.ScanningData.Storage.GetLogInfo();
        var workflowLogData = request.ScanningData.Workflow.GetLogInfo();
        // For example, with a limit of 3, events that arrive with counts 0, 1 and 2 are
        // republished carrying 1, 2 and 3, and an event that arrives with 3 takes this give-up
        // path.
        if (request.ObjectReadyForScanEvent.RetryCount >= EnvironmentVariable.ScanningRetryCount)
        {
            // Falls back to a generic message when no exception is attached, so the file always
            // gets some failure text.
            request.ScanningData.File.ExceptionDetails = request.Exception?.ToString() ?? "An error has occurred during scanning.";
            // Writes to the cache and flushes it; the callback copies only ExceptionDetails onto
            // the cached copy and leaves its other fields as they were.
            await _fileCachedProvider.WriteToCacheAndFlushAsync(request.ScanningData.File.Id, cachedFile =>
            {
                cachedFile.ExceptionDetails = request.ScanningData.File.ExceptionDetails;
            }, cancellationToken);

            // The userAgent part is left out when it is blank, so the log shows only the
            // comma-joined rules.
            var workflowLogInfo = string.IsNullOrWhiteSpace(request.ScanningData.Workflow.UserAgent)
                ? $"[rules: {string.Join(',', request.ScanningData.Workflow.Rules)}]"
                : $"[userAgent: {request.ScanningData.Workflow.UserAgent}, rules: {string.Join(',', request.ScanningData.Workflow.Rules)}]";

            await _processLogService.LogFileScannedFailed(
                request.ScanningData.File,
                request.ScanningData.Scan,
                request.ScanningData.Storage,
                workflowLogInfo,
                cancellationToken);

            // Publishes the scanned event even on final failure; a missing scan instance id is
            // sent as an empty string.
            await _eventBusService.PublishObjectScannedEvent(new ObjectScannedEvent
            {
                ObjectId = request.ScanningData.File.Id,
                ScanInstanceId = request.ScanningData.ScanInstance.Id ?? string.Empty,
                ObjectType = request.ObjectReadyForScanEvent.ObjectType,
                MessagePriority = request.ObjectReadyForScanEvent.MessagePriority,
                TenantId = _eventBusTenantProvider.TenantId,
            }, cancellationToken);

            var retryOverTemplate = $"File scan retry (Retry Over): File {objectLogData.Template} Scan {scanLogData.Template} Workflow {workflowLogData.Template} Storage {storageLogData.Template}";
            Log.Error(request.Exception, retryOverTemplate, [.. objectLogData.DataObjects, .. scanLogData.DataObjects, .. workflowLogData.DataObjects, .. storageLogData.DataObjects]);
        }
        else
        {
            // The count is raised on the event itself, so the republished event carries the new
            // count.
            request.ObjectReadyForScanEvent.RetryCount++;
            var retryTemplate = $"File scan retry (Retry Count: {request.ObjectReadyForScanEvent.RetryCount}): File {objectLogData.Template} Scan {scanLogData.Template} Workflow {workflowLogData.Template} Storage {storageLogData.Template}";
            Log.Information(retryTemplate, [.. objectLogData.DataObjects, .. scanLogData.DataObjects, .. workflowLogData.DataObjects, .. storageLogData.DataObjects]);

            // The cache is written only if either progress value is non-zero, which skips a flush
            // when nothing changed.
            if (request.ScanningData.File.Progress.Scan != 0 || request.ScanningData.File.Progress.Upload != 0)
            {
                request.ScanningData.File.Progress.Scan = 0;
                request.ScanningData.File.Progress.Upload = 0;

                await _fileCachedProvider.WriteToCacheAndFlushAsync(request.ScanningData.File.Id, cachedFile =>
                {
                    cachedFile.Progress.Upload = request.ScanningData.File.Progress.Upload;
                    cachedFile.Progress.Scan = request.ScanningData.File.Progress.Scan;
                }, cancellationToken);
            }

            // The setting is in seconds, so a value of 5 waits 5000 ms; cancelling during the wait
            // throws and skips publishing.
            await Task.Delay(EnvironmentVariable.PollyRetryTime * 1000, cancellationToken);

            // A CoreScanException reports the scan instance as unavailable and copies the routing
            // and pool fields into the new event, including the raised retry count; any other
            // exception republishes the same event.
            if (request.Exception is CoreScanException)
            {
                Log.Information("Setting scan instance {ScanInstanceId} to unavailable", request.ScanningData.ScanInstance.Id);
                await _eventBus.PublishScanInstanceUnavailableEvent(new ScanInstanceUnavailableEvent
                {
                    DownloadObjectInformation = request.ObjectReadyForScanEvent.DownloadObjectInformation,
                    ObjectId = request.ObjectReadyForScanEvent.ObjectId,
                    ObjectType = request.ObjectReadyForScanEvent.ObjectType,
                    RetryCount = request.ObjectReadyForScanEvent.RetryCount,
                    ScanPoolId = request.ObjectReadyForScanEvent.ScanPoolId,
                    FailOverScanPoolId = request.ObjectReadyForScanEvent.FailOverScanPoolId,
                    IsUsingFailOverPool = request.ObjectReadyForScanEvent.IsUsingFailOverPool,
                    MessagePriority = request.ObjectReadyForScanEvent.MessagePriority,
                    ScanInstanceId = request.ScanningData.ScanInstance.Id,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
            }
            else
            {
                await _eventBus.PublishObjectReadyForScanEvent(request.ObjectReadyForScanEvent, cancellationToken);
            }
        }
    }
}
