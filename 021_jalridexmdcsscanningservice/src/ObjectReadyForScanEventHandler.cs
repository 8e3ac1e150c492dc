/*
 * Processes an object-ready-for-scan event: it loads scanning data, starts a scan through a
 * pipeline wrapped in two retry policies, and then publishes a scanned event, hands result
 * retrieval to an asynchronous event, or publishes a retry notification. Each message gets its own
 * DI scope, tenant and trace span, and scoped services are resolved from that scope. A per-object
 * CancellationTokenSource is placed in an injected concurrent map keyed "scanId-objectId", so the
 * entry is visible to any other holder of the same map instance; the entry is removed when Handle
 * ends. Cancellations and failures are written to the file record through the write-through cache,
 * and that cache entry is then invalidated.
 */
using System.Collections.Concurrent;
using System.Text;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdcs.logging.client;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Serilog;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// Fields hold only constructor-injected dependencies; pipelines, mediator and log services are
/// resolved per message inside Handle.
/// </summary>
internal sealed class ObjectReadyForScanEventHandler : IEventHandler<ObjectReadyForScanEvent>
{
    private readonly IEventBusService _eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ICacheServiceFactory _cacheServiceFactory;
    /// <summary>
    /// Maps "scanId-objectId" to the source whose token the scan steps observe; Handle adds an
    /// entry and removes it in its finally block or when the incoming token is cancelled.
    /// </summary>
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _objectCancellationSources;
    /// <summary>
    /// Supplies the UTC time written to ProcessingFailedTime in the cancelled and failed paths.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Every argument is required; a null throws ArgumentNullException naming that parameter.
    /// </summary>
    public ObjectReadyForScanEventHandler(
        IEventBusService eventBusService,
        IServiceScopeFactory serviceScopeFactory,
        ICacheServiceFactory cacheServiceFactory,
        ConcurrentDictionary<string, CancellationTokenSource> objectCancellationSources,
        TimeProvider timeProvider
    )
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
        _objectCancellationSources = objectCancellationSources ?? throw new ArgumentNullException(nameof(objectCancellationSources));
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public async Task Handle(ObjectReadyForScanEvent message, CancellationToken cancellationToken = default)
    {
        // An already-cancelled token throws here, before any scope, tenant or map entry is
        // created.
        cancellationToken.ThrowIfCancellationRequested();

        // The scope is disposed only after the catch and finally blocks, so the services used for
        // state cleanup stay alive until then.
        using var scope = _serviceScopeFactory.CreateScope();

        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        var processLogService = scope.ServiceProvider.GetRequiredService<IProcessLogService>();

        var fileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();

        var scanningDataPipeline = scope.ServiceProvider
            .GetRequiredService<IPipeline<GetScanningDataPipelineRequest, GetScanningDataPipelineResponse>>();

        var initiateScanCommandPipeline = scope.ServiceProvider
            .GetRequiredService<IPipeline<InitiateScanCommandPipelineRequest, InitiateScanCommandResponse>>();

        var getScanResultsQueryPipeline = scope.ServiceProvider
            .GetRequiredService<IPipeline<GetScanResultsQueryPipelineRequest, GetScanResultsQueryResponse>>();

        var metricsService = scope.ServiceProvider.GetRequiredService<IMetricsService>();
        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        // The tenant is set before any pipeline call, so every pipeline resolved from this scope
        // runs after it is in place.
        tenantProvider.SetTenantId(message.TenantId);

        using var tracer = traceService.StartActiveSpan("ScanEventHandler");
        tracer.AddAttribute("Event_Type", "Object_Ready_For_Scan_Event");

        var scanningDataResponse = await scanningDataPipeline.Handle(
            new GetScanningDataPipelineRequest { Message = message },
            cancellationToken
        );

        // A non-success result or missing data ends the handler quietly: no metric is recorded, no
        // map entry is added and no file state changes.
        if (scanningDataResponse.Result != HandlerResponse.ResultType.Success || scanningDataResponse.ScanningData == null)
        {
            return;
        }

        var scanningData = scanningDataResponse.ScanningData;

        // Record metric at the start of handler to prevent skipping in case of exceptions
        metricsService.Record(() => metricsService.FileRemovedFromScanningProcessQueue(scanningData.File.DiscoveryStarted));

        // The scan steps observe this source's token rather than the incoming token; the incoming
        // token reaches them only through the registration below.
        var cts = new CancellationTokenSource();

        // For scan "s1" and file "f9" the key is "s1-f9".
        var scanObjectPair = GetCancellationDictionaryKey(scanningData.Scan.Id, scanningData.File.Id);
        // TryAdd returns false when the key already exists, for example on a duplicate event for
        // the same scan and file, and this source is then not stored.
        _objectCancellationSources.TryAdd(scanObjectPair, cts);
        // Cancelling the incoming token removes the entry for this key, cancels it and disposes
        // it; the pending step then throws OperationCanceledException and the catch below marks
        // the file cancelled.
        cancellationToken.Register(() => RemoveObjectFromCancellationSources(scanObjectPair, true));

        try
        {
            InitiateScanCommandResponse? initiateScanCommandResponse;

            // if IS skipped scan we need to skip and and use the last result
            if (scanningData.Workflow.IsIdentityScanningEnabled && scanningData.File is { SkippedScan: true })
            {
                // With rules ["a","b"] and a blank user agent this gives "[rules: a,b]"; with user
                // agent "x" it gives "[userAgent: x, rules: a,b]".
                var headers = string.IsNullOrWhiteSpace(scanningData.Workflow.UserAgent)
               ? $"[rules: {string.Join(',', scanningData.Workflow.Rules)}]"
               : $"[userAgent: {scanningData.Workflow.UserAgent}, rules: {string.Join(',', scanningData.Workflow.Rules)}]";

                await processLogService.LogFileScanned(
                    scanningData.File,
                    scanningData.Scan,
                    scanningData.Storage,
                    headers,
                    cts.Token
                );
                await _eventBusService.PublishObjectScannedEvent(new ObjectScannedEvent
                {
                    ObjectId = scanningData.File.Id,
                    ScanInstanceId = scanningData.ScanInstance.Id,
                    SessionCookie = null,
                    MessagePriority = message.MessagePriority,
                    ObjectType = message.ObjectType,
                    TenantId = message.TenantId
                }, cts.Token);
                return;
            }

            if (scanningDataResponse.Result is HandlerResponse.ResultType.Retriable or HandlerResponse.ResultType.Failed)
            {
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
                }, cts.Token);
                return;
            }

            // This returns only after the retry policies have finished; any exception they do not
            // handle reaches the catch blocks below.
            initiateScanCommandResponse =  await InitiateScanCommandHandler(initiateScanCommandPipeline, message, scanningData, cts);
            if (initiateScanCommandResponse.Result != HandlerResponse.ResultType.Success)
            {
                // A non-success result after retries is sent on to either the failed state, a
                // ScanFailedException, or a retry notification.
                await HandleUnsuccessfulInitiateScan(scope, message, fileCachedProvider, mediator, scanningData, initiateScanCommandResponse, cts.Token);
                return;
            }

            // With this flag set, results are not fetched here; the initiation response travels on
            // in a get-result event instead.
            if (EnvironmentVariable.ExperimentalFeatureAsyncScanning)
            {
                await HandleAsyncScanning(message, initiateScanCommandResponse, cts.Token);
                return;
            }

            await HandleScanResults(getScanResultsQueryPipeline, mediator, message, scanningData, initiateScanCommandResponse, cts.Token);

        }
        catch (OperationCanceledException ex)
        {
            // CancellationToken.None is passed so the state write is not stopped by the same
            // cancellation that brought control here.
            MessageLogBuilder("Initiate scan cancelled. ", scanningData, ex);
            await SetObjectToCancelledState(scope, fileCachedProvider, scanningData.File, CancellationToken.None);
        }
        catch (ScanFailedException ex)
        {
            // Unlike the general catch, this path writes no extra log line before marking the file
            // failed.
            await SetObjectToFailedState(scope, fileCachedProvider, scanningData.File, ex, CancellationToken.None);
        }
        catch (Exception ex)
        {
            // The log line lists the file, scan and storage details before the file is marked
            // failed.
            MessageLogBuilder("Initiate scan failed. ", scanningData, ex);

            await SetObjectToFailedState(scope, fileCachedProvider, scanningData.File, ex, CancellationToken.None);
        }
        finally
        {
            // Removes this handler's own pair without cancelling its source, so the map never keeps
            // entries for finished scans.
            _objectCancellationSources.TryRemove(new KeyValuePair<string, CancellationTokenSource>(scanObjectPair, cts));
            // This runs after a TryRemove that matches both key and value, so it never removes an
            // entry that another handler stored under the same key.
            cts.Dispose();
        }
    }

    /// <summary>
    /// The cases are checked in order: a listed response key marks the file failed with no retry,
    /// an unwrap failure throws ScanFailedException (caught in Handle, which marks the file
    /// failed), and every other failure publishes a retry notification. The "ALREADY_REACHED" key
    /// produced by the cached API-limit check in InitiateScanCommandHandler therefore fails the
    /// object, even though its result is Retriable.
    /// </summary>
    private async Task HandleUnsuccessfulInitiateScan(IServiceScope serviceScope, ObjectReadyForScanEvent message, IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        IMediator mediator, ScanningData scanningData, InitiateScanCommandResponse initiateScanCommandResponse,
        CancellationToken cancellationToken)
    {
        // "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED", without "_NO_RETRY", is not
        // listed: the throttle policy retries it, and if it remains after those retries it reaches
        // the retry notification.
        if (new[]
            {
                "REST_API_MSG_MAX_CORE_FILE_SIZE_EXCEEDED",
                "REST_API_MSG_SCAN_INSTANCE_API_LIMIT_ALREADY_REACHED",
                "REST_API_MSG_SCAN_INSTANCE_LIMIT_EXCEEDED",
                "REST_API_MSG_SCAN_INSTANCE_TOO_MANY_CONNECTIONS",
                "REST_API_MSG_SCAN_INSTANCE_LIMIT_REACHED",
                "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED_NO_RETRY"
            }.Contains(initiateScanCommandResponse.ResponseKey))
        {
            await SetObjectToFailedState(serviceScope, fileCachedProvider, scanningData.File, initiateScanCommandResponse.Exception, cancellationToken);
            return;
        }

        // Exception.ToString includes the message, stack trace and inner exceptions, so the text
        // is matched anywhere in that output.
        if (initiateScanCommandResponse.Exception != null && initiateScanCommandResponse.Exception.ToString()
        .Contains("Failed to unwrap content for file in scanning"))
        {
            throw new ScanFailedException("Failed to unwrap content for file in scanning",
            initiateScanCommandResponse.Exception);
        }

        // The retry notification is built from the same event and scanning data, together with the
        // initiation exception.
        var notification = CreateObjectScanRetryNotificationRequest(scanningData, message, initiateScanCommandResponse);
        await mediator.Publish(notification, cancellationToken);
    }

    private static ObjectScanRetryNotificationRequest CreateObjectScanRetryNotificationRequest(ScanningData scanningData, ObjectReadyForScanEvent message, InitiateScanCommandResponse initiateScanCommandResponse)
    {
        return new ObjectScanRetryNotificationRequest
        {
            ScanningData = scanningData,
            ObjectReadyForScanEvent = message,
            Exception = initiateScanCommandResponse.Exception,
        };
    }

    /// <summary>
    /// Uses the InitScanResult and ScanRequest from a successful initiation to fetch results; a
    /// failed query publishes a retry notification, and a successful one publishes
    /// ObjectScannedEvent.
    /// </summary>
    private async Task HandleScanResults(IPipeline<GetScanResultsQueryPipelineRequest, GetScanResultsQueryResponse> getScanResultsQueryPipeline,
        IMediator mediator, ObjectReadyForScanEvent message, ScanningData scanningData, InitiateScanCommandResponse initiateScanCommandResponse,
        CancellationToken cancellationToken)
    {
        var queryResult = await getScanResultsQueryPipeline.Handle(
               new GetScanResultsQueryPipelineRequest
               {
                   InitScanResult = initiateScanCommandResponse.InitScanResult!,
                   ScanningData = scanningData,
                   ScanRequest = initiateScanCommandResponse.ScanRequest!
               },
               cancellationToken
           );
        if (queryResult.Result != HandlerResponse.ResultType.Success)
        {
            var notification = new ObjectScanRetryNotificationRequest
            {
                ScanningData = scanningData,
                ObjectReadyForScanEvent = message,
                Exception = queryResult.Exception
            };
            await mediator.Publish(notification, cancellationToken);
        }
        else
        {
            // The session cookie is read from File.ScanResult; if that is null, the dereference
            // throws and Handle's general catch marks the file failed.
            await _eventBusService.PublishObjectScannedEvent(new ObjectScannedEvent
            {
                ObjectId = scanningData.File.Id,
                ScanInstanceId = scanningData.ScanInstance.Id ?? "",
                SessionCookie = scanningData.File.ScanResult!.SessionCookie,
                MessagePriority = message.MessagePriority,
                ObjectType = message.ObjectType,
                TenantId = message.TenantId
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Returns a Retriable "ALREADY_REACHED" response without calling the pipeline when the cache
    /// flags the API key limit for this scan and scan instance; otherwise it calls the pipeline
    /// inside two retry policies.
    /// </summary>
    private async Task<InitiateScanCommandResponse> InitiateScanCommandHandler(
        IPipeline<InitiateScanCommandPipelineRequest, InitiateScanCommandResponse> initiateScanCommandPipeline,
        ObjectReadyForScanEvent message, ScanningData scanningData, CancellationTokenSource cts)
    {
        // The cache key combines the scan id and the scan instance id, so the flag applies to one
        // pair of them.
        var isApiKeyLimitReached = await _cacheServiceFactory.CreateHashService().Get<bool>(ScanInstanceConstants.GetScanInstanceApiKeyLimitCacheKey(scanningData.Scan.Id, scanningData.ScanInstance.Id), cts.Token);
        if (isApiKeyLimitReached)
        {
            Log.Warning("API key limit reached for scan instance {ScanInstanceId} used for scan {ScanId}", scanningData.ScanInstance.Id, scanningData.Scan.Id);
            return new InitiateScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Retriable,
                ResponseKey = "REST_API_MSG_SCAN_INSTANCE_API_LIMIT_ALREADY_REACHED",
                ResponseMessage = "The Scan Instance API limit has already been reached for the current API Key.",
                Exception = new ScanFailedException($"API key limit reached for scan instance {scanningData.ScanInstance.Id} used for scan {scanningData.Scan.Id}. Please try again later. \n")
            };
        }

        // ConstantBackoff returns RequeueRetryCounter equal waits; with 5 seconds and a count of 3
        // the waits are 5, 5, 5, allowing up to 4 attempts.
        var delay = Backoff.ConstantBackoff(TimeSpan.FromSeconds(EnvironmentVariable.RateLimitTimePerRetrySeconds), EnvironmentVariable.RequeueRetryCounter);
        // Only a Retriable result with the throttle key is retried; any other result, including a
        // failure, is returned unchanged.
        var remoteRateLimitRetryPolicy = Policy.HandleResult<InitiateScanCommandResponse>(
                o => o.Result == HandlerResponse.ResultType.Retriable && o.ResponseKey == "REST_API_MSG_SCAN_INSTANCE_THROTTLE_LIMIT_EXCEEDED")
            .WaitAndRetryAsync(
                delay,
                (_, span, retryAttempt, _) =>
                    Log.Warning("Request InitiateScanCommandPipelineRequest rate limit exceeded. Retry {RetryAttempt}, waiting {RetryDelay} seconds",
                        retryAttempt, span.TotalSeconds)
            );

        // The exception retries use RequeueTimePerRetrySeconds for each wait but the same
        // RequeueRetryCounter as the throttle retries.
        var requestDelay = Backoff.ConstantBackoff(TimeSpan.FromSeconds(EnvironmentVariable.RequeueTimePerRetrySeconds), EnvironmentVariable.RequeueRetryCounter);
        // Only these three exception types are retried; any other exception propagates to Handle.
        var policy = Policy<InitiateScanCommandResponse>
            .Handle<UnavailableDisposeException>()
            .Or<InternalDisposeException>()
            .Or<DownloadObjectException>()
            .WaitAndRetryAsync(
                requestDelay,
                (delegateResult, span, retryAttempt, _) =>
                    Log.Warning(delegateResult.Exception,
                        "Request InitiateScanCommandPipelineRequest failed with exception {ExceptionType}. Retry {RetryAttempt}, waiting {RetryDelay} seconds",
                        delegateResult.Exception?.GetType().Name, retryAttempt, span.TotalSeconds)
            );

        // The exception policy is the outer one, so each outer attempt runs the whole throttle
        // retry sequence; with a count of 3, that allows up to 4 × 4 = 16 pipeline calls. The
        // waits observe cts.Token, so a cancellation during a wait throws
        // OperationCanceledException.
        return await policy.WrapAsync(remoteRateLimitRetryPolicy).ExecuteAsync(async ct =>
        {
            return await initiateScanCommandPipeline.Handle(
                new InitiateScanCommandPipelineRequest
                {
                    ScanningData = scanningData,
                    DownloadObjectInformation = message.DownloadObjectInformation,

                },
                ct
            );
        }, cts.Token);
    }

    /// <summary>
    /// Copies the event's routing, retry and pool fields into a get-result event together with the
    /// initiation response, publishes it, and logs both event ids so the two events can be linked.
    /// </summary>
    private async Task HandleAsyncScanning(ObjectReadyForScanEvent message, InitiateScanCommandResponse initiateScanCommandResponse, CancellationToken cancellationToken)
    {
        var getScanInstanceResultEvent = new ObjectGetScanInstanceResultEvent
        {
            InitScanCommandResponse = initiateScanCommandResponse,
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
        };
        await _eventBusService.PublishObjectGetScanInstanceResultEvent(getScanInstanceResultEvent, cancellationToken);
        Log.Debug("For start event {CurrentEventId} was published get results event {SentEventId}", message.Id, getScanInstanceResultEvent.Id);
    }

    /// <summary>
    /// The in-memory FileDto is updated first and the same fields are then copied onto the cached
    /// copy, which is flushed and then invalidated; unlike the failed path, the retry count is left
    /// unchanged.
    /// </summary>
    private async Task SetObjectToCancelledState(
        IServiceScope scope,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        FileDto file,
        CancellationToken cancellationToken)
    {
        // Handle passes CancellationToken.None, so this check does not throw for that call.
        cancellationToken.ThrowIfCancellationRequested();

        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        using var tracer = traceService.StartActiveSpan("SetObjectToCancelledState");

        file.ProcessingState = ProcessingState.Cancelled;
        file.FileProcessingDetails.ProcessingFailedTime = _timeProvider.GetUtcNow().UtcDateTime;

        await fileCachedProvider.WriteToCacheAndFlushAsync(
            file.Id,
            cachedFile =>
            {
                cachedFile.ProcessingState = file.ProcessingState;
                cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
            },
            cancellationToken
        );

        await fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);

        var log = file.GetLogInfo();
        Log.Information(new StringBuilder("Setting object").Append(log.Template).Append(" to cancel").ToString(), log.DataObjects);
    }

    /// <summary>
    /// Same flow as the cancelled state, plus the exception text (null when no exception is given)
    /// and a retry count increment. The incremented value is copied to the cache rather than
    /// incremented there: a count of 2 becomes 3 in both places.
    /// </summary>
    private async Task SetObjectToFailedState(
        IServiceScope scope,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        FileDto file,
        Exception? ex,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var traceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
        using var tracer = traceService.StartActiveSpan("SetObjectToFailedState");


        file.ProcessingState = ProcessingState.Failed;

        file.ExceptionDetails = ex?.ToString();
        file.FileProcessingDetails.ProcessingFailedTime = _timeProvider.GetUtcNow().UtcDateTime;
        file.FileProcessingDetails.ProcessingRetryCount++;

        await fileCachedProvider.WriteToCacheAndFlushAsync(
            file.Id,
            cachedFile =>
            {
                cachedFile.ExceptionDetails = file.ExceptionDetails;
                cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
                cachedFile.FileProcessingDetails.ProcessingRetryCount = file.FileProcessingDetails.ProcessingRetryCount;
                cachedFile.ProcessingState = file.ProcessingState;
            },
            cancellationToken
        );

        await fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);

        var log = file.GetLogInfo();

        Log.Error(new StringBuilder("Setting object").Append(log.Template).Append(" to failed").ToString(), log.DataObjects);
    }
    /// <summary>
    /// Removes by key alone, so it takes whatever source is stored for that key; when the finally
    /// block has already removed the entry, nothing happens.
    /// </summary>
    private void RemoveObjectFromCancellationSources(string scanObjectPair, bool shouldCancelCts)
    {
        if (!_objectCancellationSources.TryRemove(scanObjectPair, out var cts))
        {
            return;
        }

        if (shouldCancelCts)
        {
            cts.Cancel();
        }

        cts.Dispose();
    }

    private static string GetCancellationDictionaryKey(string scanId, string objectId)
        => $"{scanId}-{objectId}";

    /// <summary>
    /// File, scan and storage templates are joined line by line, and their data objects are passed
    /// in the same order so the placeholders line up with their values.
    /// </summary>
    private static void MessageLogBuilder(string message, ScanningData scanningData, Exception? ex)
    {
        var fileLog = scanningData.File.GetLogInfo();
        var scanLog = scanningData.Scan.GetLogInfo();
        var storageLog = scanningData.Storage.GetLogInfo();

        var stringBuilder = new StringBuilder()
            .AppendLine(message)
            .AppendLine("File" + fileLog.Template)
            .AppendLine("Scan" + scanLog.Template)
            .AppendLine("Storage" + storageLog.Template);

        Log.Information(ex, stringBuilder.ToString(), [.. fileLog.DataObjects, .. scanLog.DataObjects, .. storageLog.DataObjects]);
    }
}
