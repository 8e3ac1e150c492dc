/*
 * Wires event-bus subscriptions to handlers that drive the scanning workflow for files and
 * archives, and applies live reconfiguration of telemetry and the event bus. Bus events reach the
 * handlers only after OnStarted has subscribed them. Each event handler opens its own DI scope and
 * sets the event's tenant before resolving workers. Archive events are forwarded as MediatR
 * notifications. The scan-result path builds scanning data, registers a cancellation source under
 * a "scanId-fileId" key in a shared concurrent dictionary, runs the results pipeline, and then
 * publishes either a retry notification or an object-scanned event. Cancel-file and scan-stopped
 * events cancel sources through that same dictionary.
 */
using System.Collections.Concurrent;
using System.Text;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdcs.scanning;
using jalridex.mdss.caching;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.optel;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal sealed partial class ScanningService : IScanningService
{
    /// <summary>
    /// In-flight scan-result work, keyed by GetCancellationDictionaryKey. The dictionary is
    /// injected rather than created here, so it is the same instance as the one the container hands
    /// to any other holder.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _objectCancellationSources;
    private readonly IEventBusService _eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IMdssTelemetryManager _telemetryManager;
    /// <summary>
    /// One handler instance serves all three priority subscriptions, so the queue an event came
    /// from does not change how it is processed.
    /// </summary>
    private readonly IEventHandler<ObjectReadyForScanEvent> _objectReadyForScanEventHandler;
    private readonly IEventBusFactory _eventBusFactory;
    /// <summary>
    /// Failure and cancellation timestamps come from this clock rather than from DateTime, so the
    /// clock can be replaced.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Every dependency is required, and a null argument throws ArgumentNullException at
    /// construction time.
    /// </summary>
    public ScanningService(IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory,
        IMdssTelemetryManager telemetryManager, IEventHandler<ObjectReadyForScanEvent> objectReadyForScanEventHandler,
        IEventBusFactory eventBusFactory, ConcurrentDictionary<string, CancellationTokenSource> objectCancellationSources,
        TimeProvider timeProvider)
    {
        _objectCancellationSources =
            objectCancellationSources ?? throw new ArgumentNullException(nameof(objectCancellationSources));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        _telemetryManager = telemetryManager ?? throw new ArgumentNullException(nameof(telemetryManager));
        _objectReadyForScanEventHandler = objectReadyForScanEventHandler ??
                                          throw new ArgumentNullException(nameof(objectReadyForScanEventHandler));
        _eventBusFactory = eventBusFactory ?? throw new ArgumentNullException(nameof(eventBusFactory));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public void OnStarted(CancellationToken cancellationToken)
    {
        // A token that is already cancelled stops all subscriptions. The same token is then handed
        // to each subscription.
        cancellationToken.ThrowIfCancellationRequested();

        _eventBusService.SubscribeToObjectReadyForScanEventHigh(_objectReadyForScanEventHandler.Handle,
            cancellationToken);
        _eventBusService.SubscribeToObjectReadyForScanEventMedium(_objectReadyForScanEventHandler.Handle,
            cancellationToken);
        _eventBusService.SubscribeToObjectReadyForScanEventLow(_objectReadyForScanEventHandler.Handle,
            cancellationToken);
        _eventBusService.SubscribeToObjectGetScanInstanceResultEvent(ObjectGetScanInstanceResultEventHandler,
            cancellationToken);
        _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken);
        _eventBusService.SubscribeToCancelFileEvent(CancelFileEventHandler, cancellationToken);
        _eventBusService.SubscribeToRetrieveArchiveResultsEvent(RetrieveArchiveResultsEventHandler, cancellationToken);
        _eventBusService.SubscribeToProcessRemainingArchiveFilesEvent(ProcessRemainingArchiveFilesEventHandler,
            cancellationToken);
        _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler,
            cancellationToken);
        _eventBusService.SubscribeToReconfigureEventBusEvent(ReconfigureEventBusEventHandler,
            cancellationToken);
    }

    /// <summary>
    /// Copies the event into a notification and publishes it. Every handler that MediatR resolves
    /// through this scope therefore runs with the event's tenant already set.
    /// </summary>
    public async Task RetrieveArchiveResultsEventHandler(
        RetrieveArchiveResultsEvent retrieveArchiveResultsEvent,
        CancellationToken cancellationToken = default)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        // The tenant must be set before Publish, because handlers are resolved from this scope
        // during that call.
        tenantProvider.SetTenantId(retrieveArchiveResultsEvent.TenantId);

        RetrieveArchiveResultsRequest retrieveArchiveResultsRequest = new()
        {
            DataId = retrieveArchiveResultsEvent.DataId,
            ScanResultId = retrieveArchiveResultsEvent.ScanResultId,
            Url = retrieveArchiveResultsEvent.Url,
            ApiKey = retrieveArchiveResultsEvent.ApiKey,
            SessionCookie = retrieveArchiveResultsEvent.SessionCookie,
            FileId = retrieveArchiveResultsEvent.FileId,
            ScanId = retrieveArchiveResultsEvent.ScanId
        };

        await mediator.Publish(retrieveArchiveResultsRequest, cancellationToken);
    }

    public async Task ProcessRemainingArchiveFilesEventHandler(
        ProcessRemainingArchiveFilesEvent processRemainingArchiveFilesEvent,
        CancellationToken cancellationToken = default)
    {
        // Same shape as RetrieveArchiveResultsEventHandler. The scope, and with it the tenant
        // setting, is disposed only after the awaited Publish completes.
        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.SetTenantId(processRemainingArchiveFilesEvent.TenantId);

        var processRemainingArchiveFilesRequest = new ProcessRemainingArchiveFilesRequest
        {
            DataId = processRemainingArchiveFilesEvent.DataId,
            ScanResultId = processRemainingArchiveFilesEvent.ScanResultId,
            Url = processRemainingArchiveFilesEvent.Url,
            ApiKey = processRemainingArchiveFilesEvent.ApiKey,
            SessionCookie = processRemainingArchiveFilesEvent.SessionCookie,
            FileId = processRemainingArchiveFilesEvent.FileId,
            ScanId = processRemainingArchiveFilesEvent.ScanId
        };

        await mediator.Publish(processRemainingArchiveFilesRequest, cancellationToken);
    }

    /// <summary>
    /// Handles the result of a scan-instance request. The message is also passed where an
    /// ObjectReadyForScanEvent is expected, both to BuildScanningData and to the retry
    /// notification.
    /// </summary>
    private async Task ObjectGetScanInstanceResultEventHandler(ObjectGetScanInstanceResultEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        var getScanResultsQueryPipeline =
            scope.ServiceProvider
                .GetRequiredService<IPipeline<GetScanResultsQueryPipelineRequest, GetScanResultsQueryResponse>>();
        // The tenant is set before BuildScanningData so that the mediator requests below run for
        // the event's tenant.
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(message.TenantId);
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        // The span stays open for the whole handler, including the failure and cancellation
        // writes.
        using var tracer = traceService.StartActiveSpan("ScanEventHandler");
        tracer.AddAttribute("Event_Type", "Get_Scan_Instance_Result_Event");

        // This call sits outside the try, so its requeue, missing-record, cancellation and
        // initialization exceptions leave this handler unhandled. No state is written for them
        // here.
        var scanningData = await BuildScanningData(mediator, message, cancellationToken);

        // Reached only when a Success response carried null scanning data.
        if (scanningData == null)
        {
            return;
        }

        // The source is not linked to the bus token. Bus cancellation reaches the pipeline only
        // through the dictionary entry and the callback registered below.
        var cts = new CancellationTokenSource();
        var scanObjectPair = GetCancellationDictionaryKey(scanningData.Scan.Id, scanningData.File.Id);

        // TryAdd does not overwrite. If a key for the same scan and file is already present, this
        // handler's cts is never registered and cannot be cancelled from outside. The finally
        // block removes only this handler's own entry and disposes its own source.
        _objectCancellationSources.TryAdd(scanObjectPair, cts);
        // On bus cancellation, the callback removes the key and cancels whatever source is stored
        // under it. The pipeline then sees that through cts.Token.
        cancellationToken.Register(() => RemoveObjectFromCancellationSources(scanObjectPair, true));

        try
        {
            var getScanResultsQueryResponse = await getScanResultsQueryPipeline.Handle(
                new GetScanResultsQueryPipelineRequest
                {
                    InitScanResult = message.InitScanCommandResponse.InitScanResult,
                    ScanningData = scanningData,
                    ScanRequest = message.InitScanCommandResponse.ScanRequest
                },
                cts.Token);
            // Any result other than Success (error, not-found, cancel) is handed to the retry
            // notification, and no object-scanned event is published.
            if (getScanResultsQueryResponse.Result != HandlerResponse.ResultType.Success)
            {
                await mediator.Publish(new ObjectScanRetryNotificationRequest
                {
                    ScanningData = scanningData,
                    ObjectReadyForScanEvent = message,
                    Exception = getScanResultsQueryResponse.Exception
                }, cts.Token);
                return;
            }

            // A null scan instance id is sent as an empty string.
            await _eventBusService.PublishObjectScannedEvent(new ObjectScannedEvent
            {
                ObjectId = scanningData.File.Id,
                ScanInstanceId = scanningData.ScanInstance.Id ?? "",
                ObjectType = message.ObjectType,
                MessagePriority = message.MessagePriority,
                TenantId = message.TenantId
            }, cts.Token);
        }
        catch (OperationCanceledException ex)
        {
            // This catch also covers cancellations issued through CancelFileEventHandler and
            // ScanStoppedEventHandler, because they cancel this handler's source.
            MessageLogBuilder(": Getting scan results canceled for", scanningData, ex);
            // CancellationToken.None is used because cts may already be cancelled, and the state
            // write must still complete.
            await SetObjectToCancelledState(scope, fileCachedProvider, scanningData.File, CancellationToken.None);
        }
        catch (ScanFailedException ex)
        {
            // Nothing is logged here beyond the error that SetObjectToFailedState writes itself.
            // Because ScanFailedException is caught before the general catch, it takes this path.
            await SetObjectToFailedState(scope, fileCachedProvider, scanningData.File, ex, CancellationToken.None);
        }
        catch (Exception ex)
        {
            MessageLogBuilder(": Failed to get scan results for", scanningData, ex);
            await SetObjectToFailedState(scope, fileCachedProvider, scanningData.File, ex, CancellationToken.None);
        }
        finally
        {
            // Removal without cancelling always runs here, so the dictionary never keeps an entry
            // for an object whose handler has finished. Only this handler's own source is removed,
            // and it is disposed.
            _objectCancellationSources.TryRemove(
                new KeyValuePair<string, CancellationTokenSource>(scanObjectPair, cts));
            // A source removed by RemoveObjectFromCancellationSources is disposed there as well.
            // CancellationTokenSource.Dispose tolerates being called again.
            cts.Dispose();
        }
    }

    /// <summary>
    /// Only objects currently in the dictionary are affected, and unknown keys are skipped. The
    /// running handler's catch then writes the cancelled state.
    /// </summary>
    private Task CancelFileEventHandler(CancelFileEvent message, CancellationToken cancellationToken)
    {
        foreach (var fileCancelInformation in message.FilesCancelInformation)
        {
            var key = GetCancellationDictionaryKey(fileCancelInformation.ScanId, fileCancelInformation.FileId);
            RemoveObjectFromCancellationSources(key, shouldCancelCts: true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the scanning data only on a Success response. Every other outcome throws, so the
    /// caller's null check covers just a Success without data.
    /// </summary>
    private async Task<ScanningData> BuildScanningData(IMediator mediator, ObjectReadyForScanEvent message,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The caller's mediator is used, so the request runs in the caller's scope and tenant.
        var initializeScanningDataResponse = await mediator.Send(new InitializeScanningDataRequest
        {
            ObjectId = message.ObjectId,
            Message = message,
            Passwords = message.Passwords
        }, cancellationToken);
        // This scope exists only to supply the trace service for the span.
        using var scope = _serviceScopeFactory.CreateScope();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        using var tracer = traceService.StartActiveSpan("HandleInitResult");

        // A null response falls through to the invalid-response error at the end.
        if (initializeScanningDataResponse != null)
        {
            switch (initializeScanningDataResponse.Result)
            {
                // A timeout becomes a RequeueException, which signals that the event should go
                // back on the queue.
                case HandlerResponse.ResultType.Error when initializeScanningDataResponse.Exception is TimeoutException exception:
                    Log.Error(exception, "A timeout occurred. Adding event back in queue");
                    throw new RequeueException("Timeout encountered. Adding event back in queue", exception);

                // Of missing-record failures, only PasswordArchiveNeeded is retried. Any other
                // missing prerequisite is rethrown at once.
                case HandlerResponse.ResultType.NotFound when initializeScanningDataResponse.Exception is MissingDbRecordException missingDbRecordException:
                {
                    if (missingDbRecordException.MissingPrerequisite != MissingPrerequisite.PasswordArchiveNeeded)
                        throw missingDbRecordException;

                    // Retry cap. If RequeueRetryCounter were 3, a message arriving with RetryCount
                    // 3 is rethrown without a republish, while one with RetryCount 2 is
                    // republished with 3.
                    if (message.RetryCount == EnvironmentVariable.RequeueRetryCounter)
                        throw missingDbRecordException;

                    // This increments the incoming message as well as the copy published below.
                    message.RetryCount++;
                    // Republishes a fresh ready-for-scan event that carries the incremented count
                    // and the original routing, pool and tenant fields.
                    await _eventBusService.PublishObjectReadyForScanEvent(new ObjectReadyForScanEvent
                    {
                        ObjectId = message.ObjectId,
                        DownloadObjectInformation = message.DownloadObjectInformation,
                        RetryCount = message.RetryCount,
                        ScanPoolId = message.ScanPoolId,
                        FailOverScanPoolId = message.FailOverScanPoolId,
                        IsUsingFailOverPool = message.IsUsingFailOverPool,
                        Passwords = message.Passwords,
                        ObjectType = message.ObjectType,
                        MessagePriority = message.MessagePriority,
                        TenantId = message.TenantId
                    }, cancellationToken);

                    // The current delivery still ends in the exception, even though a retry was
                    // queued.
                    throw missingDbRecordException;
                }
                // An object that was already cancelled surfaces as OperationCanceledException.
                // Because BuildScanningData runs before the caller's try, this propagates rather
                // than writing the cancelled state again.
                case HandlerResponse.ResultType.Cancel when initializeScanningDataResponse.ResponseKey == "ALREADY_CANCELLED":
                    throw new OperationCanceledException("File was already cancelled");
                case HandlerResponse.ResultType.Cancel when initializeScanningDataResponse.ResponseKey == "ALREADY_FAILED":
                    // An object that was already failed rethrows the exception carried by the
                    // response.
                    throw initializeScanningDataResponse.Exception;
                case HandlerResponse.ResultType.Success:
                    return initializeScanningDataResponse.ScanningData;
            }
        }

        // Reached for a null response and for any result that no case matches, such as an Error
        // with a non-timeout exception or Cancel with another key.
        Log.Error("Invalid response from InitializeScanningDataRequest: {Response}",
            initializeScanningDataResponse);
        throw new InitializationResultException("Invalid response from InitializeScanningDataRequest");
    }

    /// <summary>
    /// Marks the object failed in two places: first on the passed DTO, then on the cached copy
    /// through the write-through callback. The flushed entry is then invalidated so that the next
    /// read reloads it.
    /// </summary>
    private async Task SetObjectToFailedState(IServiceScope scope,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider, FileDto file, Exception ex,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        using var tracer = traceService.StartActiveSpan("SetObjectToFailedState");

        file.ProcessingState = ProcessingState.Failed;
        // A null exception leaves ExceptionDetails null.
        file.ExceptionDetails = ex?.ToString();
        file.FileProcessingDetails.ProcessingFailedTime = _timeProvider.GetUtcNow().UtcDateTime;
        // The increment is made on the local DTO and then copied across, so the cache receives
        // local count + 1 whatever it held. For example, a local count of 2 writes 3.
        file.FileProcessingDetails.ProcessingRetryCount++;

        await fileCachedProvider.WriteToCacheAndFlushAsync(file.Id, cachedFile =>
        {
            cachedFile.ExceptionDetails = file.ExceptionDetails;
            cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
            cachedFile.FileProcessingDetails.ProcessingRetryCount = file.FileProcessingDetails.ProcessingRetryCount;
            cachedFile.ProcessingState = file.ProcessingState;
        }, cancellationToken);
        await fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);
        var log = file.GetLogInfo();
        // The prefix and suffix are concatenated around the DTO's own template, so its
        // placeholders still bind to log.DataObjects in order.
        Log.Error("Setting object" + log.Template + " to failed", log.DataObjects);
    }

    /// <summary>
    /// Unlike the failed path, this leaves ExceptionDetails and the retry count unchanged. The
    /// cancel time is recorded in ProcessingFailedTime.
    /// </summary>
    private async Task SetObjectToCancelledState(IServiceScope scope,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        FileDto file, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        using var tracer = traceService.StartActiveSpan("SetObjectToCancelledState");

        file.ProcessingState = ProcessingState.Cancelled;
        file.FileProcessingDetails.ProcessingFailedTime = _timeProvider.GetUtcNow().UtcDateTime;

        await fileCachedProvider.WriteToCacheAndFlushAsync(file.Id, cachedFile =>
        {
            cachedFile.ProcessingState = file.ProcessingState;
            cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
        }, cancellationToken);
        await fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);
        var log = file.GetLogInfo();
        Log.Information("Setting object" + log.Template + " to cancel", log.DataObjects);
    }

    /// <summary>
    /// Only the caller whose TryRemove succeeds cancels and disposes the source. Concurrent calls
    /// for the same key therefore act once, and later calls do nothing.
    /// </summary>
    private void RemoveObjectFromCancellationSources(string scanObjectPair, bool shouldCancelCts)
    {
        if (!_objectCancellationSources.TryRemove(scanObjectPair, out var cancellationToken))
        {
            return;
        }

        if (shouldCancelCts)
        {
            try
            {
                cancellationToken.Cancel();
            }
            catch (ObjectDisposedException objectDisposedException)
            {
                // The source was disposed elsewhere, typically by the handler's finally block, so
                // it is neither cancelled nor disposed here.
                Log.Error(objectDisposedException, "Could not cancel CTS for {Key} because it was already disposed.",
                    scanObjectPair);
                return;
            }
        }

        // Disposal follows Cancel, so the token's callbacks have already run by this point.
        cancellationToken.Dispose();
    }

    /// <summary>
    /// Cancels every in-flight object of the stopped scan, emits post-processed events for the
    /// objects that still exist, and then requests a statistics report.
    /// </summary>
    private async Task ScanStoppedEventHandler(ScanStoppedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScope();
        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
        var scanCachedProvider = scope.ServiceProvider.GetRequiredService<IReadCachedProvider<ScanDto>>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        scope.ServiceProvider.GetRequiredService<ITenantProvider>().SetTenantId(message.TenantId);
        using var tracer = traceService.StartActiveSpan("ScanEventHandler");
        tracer.AddAttribute("Event_Type", "Scan_Stopped_Event");

        var scan = await scanCachedProvider.GetById(message.ScanId, cancellationToken);

        // An unknown scan ends the handler without publishing a statistics event.
        if (scan == null)
        {
            return;
        }

        // This skips the key scan when no objects are in flight. The statistics event below is
        // still published.
        var objectsToCancel = _objectCancellationSources.IsEmpty
            ? new List<string>()
            : _objectCancellationSources.Keys
                .Where(scanCancellationMapKey => scanCancellationMapKey.StartsWith(scan.Id, StringComparison.Ordinal))
                .ToList();

        foreach (var key in objectsToCancel)
        {
            RemoveObjectFromCancellationSources(key, shouldCancelCts: true);
            // Recovers the object id from the key. Scan "s1" and key "s1-f9" give "f9", because
            // slicing past "s1-" leaves any hyphens in the object id intact.
            var objectId = key[(scan.Id + "-").Length..];
            var objectFile = await fileCachedProvider.GetById(objectId, cancellationToken);

            // An object missing from the cache is skipped, and no post-processed event is
            // published for it.
            if (objectFile != null)
            {
                await _eventBusService.PublishFilePostProcessedEvent(new FilePostProcessedEvent
                {
                    ObjectId = objectFile.Id,
                    SourceStorageId = scan.StorageId,
                    MessagePriority = scan.Priority,
                    TenantId = message.TenantId
                }, cancellationToken);
            }
        }

        // Requests report generation without refreshing stats. The identifier is a time-ordered
        // version 7 GUID that is new on every call.
        await _eventBusService.PublishTriggerStatisticsOrchestrationEvent(new TriggerStatisticsOrchestrationEvent
        {
            ScanId = scan.Id,
            ScanType = scan.ScanType,
            ShouldGenerateReport = true,
            ShouldRefreshStats = false,
            StatisticsIdentifier = Guid.CreateVersion7().ToString(),
            TenantId = message.TenantId
        }, cancellationToken);
    }

    /// <summary>
    /// Builds the dictionary key, for example scan "s1" and file "f9" give "s1-f9".
    /// ScanStoppedEventHandler relies on the scan id being the key's prefix.
    /// </summary>
    private static string GetCancellationDictionaryKey(string scanId, string objectId)
    {
        return scanId + "-" + objectId;
    }

    /// <summary>
    /// Builds one multi-line template from the file, scan and storage templates and concatenates
    /// their data objects in the same order, so the placeholders bind positionally.
    /// </summary>
    private static void MessageLogBuilder(string message, ScanningData scanningData, Exception ex)
    {
        var fileLog = scanningData.File.GetLogInfo();
        var scanLog = scanningData.Scan.GetLogInfo();
        var storageLog = scanningData.Storage.GetLogInfo();

        var builder = new StringBuilder();
        builder.AppendLine(message)
            .AppendLine("File" + fileLog.Template)
            .AppendLine("Scan" + scanLog.Template)
            .AppendLine("Storage" + storageLog.Template);
        // Logged at Information level even when the exception is a failure.
        Log.Information(ex, builder.ToString(),
            fileLog.DataObjects.Concat(scanLog.DataObjects).Concat(storageLog.DataObjects).ToArray());
    }

    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The telemetry configuration is replaced in place, without waiting on anything or
        // resubscribing.
        _telemetryManager.Reconfigure(request.TelemetryConfig);
        return Task.CompletedTask;
    }

    private async Task ReconfigureEventBusEventHandler(ReconfigureEventBusEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // When the factory offers no reconfigurable instance, the event is ignored without any log
        // entry.
        var reconfigurableInstance = _eventBusFactory.GetReconfigurableInstance();
        if (reconfigurableInstance == null)
        {
            return;
        }
        // The raw target value is cast to the enum. Only Scanning or All are acted on here.
        if ((ReconfigureTargetService)request.TargetService is not (ReconfigureTargetService.Scanning or ReconfigureTargetService.All))
        {
            Log.Information("Received EventBus reconfiguration event for target service {TargetService}, skipping reconfiguration in Scanning Service",
                request.TargetService);
            return;
        }
        // The three settings are optional and applied in order. An exception from one update
        // propagates and skips the updates that follow.
        if (request.PrefetchCount.HasValue)
        {
            await reconfigurableInstance.UpdatePrefetchCount(request.PrefetchCount.Value, cancellationToken);
            Log.Information("EventBus prefetch reconfigured to {PrefetchCount}", request.PrefetchCount.Value);
        }
        if (request.ConsumerMultiplier.HasValue)
        {
            await reconfigurableInstance.UpdateConsumerMultiplier(request.ConsumerMultiplier.Value, cancellationToken);
            Log.Information("EventBus consumer multiplier reconfigured to {ConsumerMultiplier}",
                request.ConsumerMultiplier.Value);
        }
        if (request.RpcConsumerMultiplier.HasValue)
        {
            await reconfigurableInstance.UpdateRpcConsumerMultiplier(request.RpcConsumerMultiplier.Value, cancellationToken);
            Log.Information("EventBus RPC consumer multiplier reconfigured to {RpcConsumerMultiplier}",
                request.RpcConsumerMultiplier.Value);
        }
    }
}
