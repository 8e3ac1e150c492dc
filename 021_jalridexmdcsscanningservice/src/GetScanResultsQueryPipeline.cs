/*
 * Fetches a file's scan result from a scan instance and, on success, records that result wherever
 * the file is tracked. Handle sends a GetScanResultsQueryRequest through the mediator. A failed or
 * incomplete reply publishes a cancel notification and returns a trimmed copy of the failure. A
 * good reply goes through SetObjectCompletedScanInformation, which updates the shared ScanningData
 * file DTO, stores engine information and the scan result row, then updates the cache, publishes
 * the archive event, writes the process log and records metrics. The DTO must be changed before it
 * is turned into a DB entity, and the result row's Id must exist before the cache and archive
 * event use it.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdcs.scanning.service;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdcs.logging.client;
using Serilog;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using LogMessage = jalridex.mdcs.common.TemplateLog;
using File = jalridex.mdss.database.common.File;
using CoreEngine = jalridex.mdss.core.infrastructure.CoreEngine;
using DbCoreEngine = jalridex.mdss.database.common.CoreEngine;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// The field initializers below check every primary-constructor parameter for null once, so a
/// missing dependency fails construction with ArgumentNullException rather than failing later
/// inside Handle.
/// </summary>
sealed class GetScanResultsQueryPipeline(IMediator mediator, IProcessLogService processLogService,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider, ICoreScanResultRepository coreScanResultRepository,
        IObjectRemediationActionRepository objectRemediationActionRepository,
        IObjectIdentityService objectIdentityService, ICoreEnginesInformationRepository coreEnginesInformationRepository,
        IEventBusService eventBusService, jalridex.mdss.optel.IMetricsService metricsService,
        jalridex.mdss.optel.ITraceService traceService, jalridex.mdss.eventbus.common.IEventBusTenantProvider eventBusTenantProvider,
        TimeProvider timeProvider, jalridex.mdss.caching.ICacheServiceFactory cacheServiceFactory)
    : IPipeline<GetScanResultsQueryPipelineRequest, GetScanResultsQueryResponse>
{
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    private readonly IProcessLogService _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
    private readonly IObjectIdentityService _objectIdentityService = objectIdentityService ?? throw new ArgumentNullException(nameof(objectIdentityService));
    private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
    private readonly IObjectRemediationActionRepository _objectRemediationActionRepository = objectRemediationActionRepository ?? throw new ArgumentNullException(nameof(objectRemediationActionRepository));
    private readonly ICoreScanResultRepository _coreScanResultRepository = coreScanResultRepository ?? throw new ArgumentNullException(nameof(coreScanResultRepository));
    private readonly ICoreEnginesInformationRepository _coreEnginesInformationRepository = coreEnginesInformationRepository ?? throw new ArgumentNullException(nameof(coreEnginesInformationRepository));
    private readonly jalridex.mdss.optel.IMetricsService _metricsService = metricsService ?? throw new ArgumentNullException(nameof(metricsService));
    private readonly jalridex.mdss.optel.ITraceService _traceService = traceService ?? throw new ArgumentNullException(nameof(traceService));
    private readonly jalridex.mdss.eventbus.common.IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    private readonly TimeProvider _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    private readonly jalridex.mdss.caching.ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));

    /// <summary>
    /// Used as the value for full scan progress; upload progress is set to the literal 100 in
    /// SetCompletedScanInformationToFileDto.
    /// </summary>
    private const int MaxPercentage = 100;
    /// <summary>
    /// Builds a Serilog message template and its argument array in one pass, so the placeholders
    /// and values stay aligned: the data id comes first, then the File, Scan, Workflow and Storage
    /// sections, in the same order in both the template and the Concat chain.
    /// </summary>
    private static (string, object[]) GetLoggingContext(ScanningData scanningData, string dataId)
    {
        const string objDataId = "objectDataId";
        LogMessage fileLogInfo = scanningData.File.GetLogInfo();
        LogMessage scanLogInfo = scanningData.Scan.GetLogInfo();
        LogMessage storageLogInfo = scanningData.Storage.GetLogInfo();
        LogMessage workflowLogInfo = scanningData.Workflow.GetLogInfo();

        // The triple braces render as a single-braced placeholder, so the template gets
        // {objectDataId} while the interpolation inserts each section's own template text after
        // its label.
        string template = $@"
 DataId: {{{objDataId}}}
 File{fileLogInfo.Template}
 Scan{scanLogInfo.Template}
 Workflow{workflowLogInfo.Template}
 Storage{storageLogInfo.Template}";
        // Reordering these Concat calls without reordering the template lines above would attach
        // the values to the wrong placeholders.
        object[] objects = (new object[] { dataId })
            .Concat(fileLogInfo.DataObjects)
            .Concat(scanLogInfo.DataObjects)
            .Concat(workflowLogInfo.DataObjects)
            .Concat(storageLogInfo.DataObjects).ToArray();

        return (template, objects);
    }

    /// <summary>
    /// Returns the query response on success or on a handled failure. It throws
    /// OperationCanceledException when the client cancels and ScanFailedException for any other
    /// exception; every one of these paths except success first publishes a cancel notification.
    /// </summary>
    public async Task<GetScanResultsQueryResponse> Handle(GetScanResultsQueryPipelineRequest request,
        CancellationToken cancellationToken)
    {
        // Counts each invocation of this pipeline as a service metric before any work or
        // cancellation check.
        _metricsService.Record(() => _metricsService.RecordService("GetScanResultsQueryPipelineHandle"));
        // client side cancel
        cancellationToken.ThrowIfCancellationRequested();
        ScanningData scanningData = request.ScanningData;

        GetScanResultsQueryResponse getScanResultsQueryResponse;

        // Only the scan instance timeout is carried into the settings sent with the query.
        ScanSettings scanSettings = CreateScanSettings(request.ScanningData.ScanInstance);
        ScanRequest scanRequest = request.ScanRequest;
        string dataId = request.InitScanResult.DataId;

        (string contextTemplate, object[] contextObjects) = GetLoggingContext(scanningData, dataId);
        using jalridex.optel.ITelemetrySpanWrapper? tracer = _traceService.StartActiveSpan("GetResultsCommandPipeline", System.Diagnostics.ActivityKind.Server);

        // The try covers both the query and all result persistence, so a failure while storing
        // results also cancels the scan and is reported as a failed scan.
        try
        {
            // The mediator handler does the actual result retrieval; this pipeline only decides
            // what to do with its reply.
            getScanResultsQueryResponse = await _mediator.Send(new GetScanResultsQueryRequest
            {
                InitScanResult = request.InitScanResult,
                ScanSettings = scanSettings,
                ScanRequest = scanRequest
            }, cancellationToken);

            // Early exit if response is not successful
            if (getScanResultsQueryResponse.Result != HandlerResponse.ResultType.Success ||
                getScanResultsQueryResponse.CoreScanResultRest == null ||
                getScanResultsQueryResponse.CoreScanResultsString == null)
            {
                // Reached when the result is not Success or when either the parsed result or the
                // raw result string is missing; both payloads are needed below, one to build the
                // DTO and one to store verbatim.
                return await CancelScanRequestAndRetryEntireProcess(request, scanRequest, dataId, contextTemplate,
                    contextObjects, getScanResultsQueryResponse);
            }

            // Process successful response
            CoreScanResultRest internalScanResult = getScanResultsQueryResponse.CoreScanResultRest!;
            // The raw string is kept alongside the parsed object because the scan result row
            // stores the original text.
            string coreScanResultString = getScanResultsQueryResponse.CoreScanResultsString!;
            // The DTO form is what is cached, checked for extracted files and used for metrics.
            CoreScanResultDto internalScanResultDto = internalScanResult.ToCoreScanResult();
            // Engines is passed with the null-forgiving operator; SetCoreEnginesInformation still
            // handles a null dictionary by asking the scan instance for its engines.
            bool waitingForArchives = await SetObjectCompletedScanInformation(
                coreScanResultString,
                scanningData,
                internalScanResultDto,
                internalScanResult.Engines!,
                request.InitScanResult,
                scanRequest,
                cancellationToken);

            StringBuilder logBuilder = new();
            logBuilder.Append("GetScanResultsQueryPipeline: Scan Successful - " + contextTemplate);
            // contextObjects fill the placeholders that GetLoggingContext put into
            // contextTemplate.
            Log.Information(logBuilder.ToString(), contextObjects);
            // The caller uses this flag to know that the scan is not final until archive results
            // arrive.
            getScanResultsQueryResponse.WaitingForArchiveCompletion = waitingForArchives;
            if (waitingForArchives)
            {
                // Stays null when the result has no ExtractedFiles section even though archive
                // waiting was chosen.
                getScanResultsQueryResponse.ArchiveTotalFiles = internalScanResultDto.ExtractedFiles?.TotalExtractedFiles;
            }

            return getScanResultsQueryResponse;
        }
        catch (OperationCanceledException)
        {
            // Client side cancel
            await _mediator.Publish(new CancelScanNotificationRequest
            {
                DataId = dataId,
                ScanRequest = scanRequest,
                ScanInstanceType = request.ScanningData.ScanInstance.ScanInstanceType
            }, CancellationToken.None);
            // A bare rethrow keeps the original cancellation exception and stack trace for the
            // caller; the notification above uses CancellationToken.None because the request token
            // is already cancelled.
            throw;
        }
        catch (Exception ex)
        {
            // The message text matches the one in CancelScanRequestAndRetryEntireProcess, but this
            // path also logs the exception.
            StringBuilder logBuilder = new();
            logBuilder.Append("GetScanResultsQueryPipeline: Scan Exception - " + contextTemplate);
            Log.Error(ex, logBuilder.ToString(), contextObjects);
            await _mediator.Publish(new CancelScanNotificationRequest
            {
                DataId = dataId,
                ScanRequest = scanRequest,
                ScanInstanceType = request.ScanningData.ScanInstance.ScanInstanceType
            }, CancellationToken.None);
            // The original exception is kept as the inner exception; the scan context is formatted
            // from the scan request only.
            throw new ScanFailedException("Getting file scan results failed \n" + ScanInstanceErrorHelper.FormatScanContext(null, scanRequest), ex);
        }
    }

    /// <summary>
    /// Publishes the cancel notification, logs the failure and returns a new response holding only
    /// Result, Exception, ResponseMessage and ResponseKey, so no scan payload or archive fields
    /// reach the caller; the caller acts on Result.
    /// </summary>
    private async Task<GetScanResultsQueryResponse> CancelScanRequestAndRetryEntireProcess(GetScanResultsQueryPipelineRequest request, ScanRequest scanRequest, string dataId, string contextTemplate, object[] contextObjects, GetScanResultsQueryResponse getScanResultsQueryResponse)
    {
        // CancellationToken.None makes the notification go out regardless of the request token's
        // state.
        await _mediator.Publish(new CancelScanNotificationRequest
        {
            DataId = dataId,
            ScanRequest = scanRequest,
            ScanInstanceType = request.ScanningData.ScanInstance.ScanInstanceType
        }, CancellationToken.None);

        StringBuilder logBuilder = new();
        logBuilder.Append("GetScanResultsQueryPipeline: Scan Exception - " + contextTemplate);
        // No exception object is available here, so only the context template and values are
        // logged.
        Log.Error(logBuilder.ToString(), contextObjects);

        return new GetScanResultsQueryResponse
        {
            Result = getScanResultsQueryResponse.Result,
            Exception = getScanResultsQueryResponse.Exception,
            ResponseMessage = getScanResultsQueryResponse.ResponseMessage,
            ResponseKey = getScanResultsQueryResponse.ResponseKey
        };
    }

    /// <summary>
    /// Applies a successful result to the file, persists it and side effects, and returns whether
    /// the caller should wait for archive results. Every step honours the same waitingForArchives
    /// decision.
    /// </summary>
    private async Task<bool> SetObjectCompletedScanInformation(
        string coreScanResultsString,
        ScanningData scanningData,
        CoreScanResultDto internalScanResult,
        Dictionary<string, IEnumerable<CoreEnginesRest>> coreEnginesRest,
        ScanInstanceRequestResult scanInstanceRequest,
        ScanRequest scanRequest,
        CancellationToken cancellationToken)
    {
        // Checked once up front; later awaits pass the token to each call instead.
        cancellationToken.ThrowIfCancellationRequested();

        // Determine whether archives are enabled, have been extracted, and whether we should wait for them
        bool hasExtractedFiles = internalScanResult.HasExtractedFiles();
        // All four must hold. For example, with archive storage and waiting enabled, performance
        // mode off and extracted files present, this is true; turning on performance mode alone
        // makes it false.
        bool waitingForArchives = EnvironmentVariable.StoreArchiveScanResults
            && EnvironmentVariable.WaitForArchiveCompletion
            && !EnvironmentVariable.PerformanceMode
            && hasExtractedFiles;

        // Map scan result and metadata onto the file record
        SetCompletedScanInformationToFileDto(scanningData, internalScanResult);

        // Hold extraction at 75% while archive results are pending
        if (waitingForArchives)
        {
            // Set after the general completion mapping and before ToFileDb, so the held value is
            // in place when the DTO is converted.
            scanningData.File.Progress.ArchiveExtraction = 75;
        }

        // Transform the file DTO into a DB entity and persist engine information
        var dbFile = scanningData.File.ToFileDb();

        // The returned string is stored on the scan result row as its CoreEnginesHash.
        string engineHash = await SetCoreEnginesInformation(scanningData, coreEnginesRest, cancellationToken);

        // Persist the complete scan result to the database
        CoreScanResult newScanResult = BuildCoreScanResultSql(scanningData, dbFile, coreScanResultsString, engineHash);
        // The row is added before the cache update so the cached ScanResultId refers to a stored
        // row.
        await _coreScanResultRepository.Add(newScanResult, cancellationToken);

        // When no REST IP is available, fall back to the scan URL
        string baseUrl = string.IsNullOrWhiteSpace(scanInstanceRequest.RestIp)
            ? scanRequest.ScanUrl
            : UriUtils.Build(
                new Uri(scanRequest.ScanUrl).Scheme,
                scanInstanceRequest.RestIp);

        // Logs the same 75 value that was written to the DTO and is written to the cache.
        if (waitingForArchives)
        {
            Log.Information("Archive processing pending for file {FileId}, scan progress held at {Progress}%",
                scanningData.File.Id, (short)75);
        }
        // Receives both flags: hasExtractedFiles controls publishing the archive event,
        // waitingForArchives controls the held progress in the cache.
        await UpdateCacheAndPublishResults(scanningData, internalScanResult, newScanResult,
            dbFile, baseUrl, scanRequest, hasExtractedFiles, waitingForArchives, cancellationToken);

        // Record threat metrics for detections found in the main file scan
        RecordThreatsFound(internalScanResult);
        // Metrics are recorded last, only after persistence and publishing have completed without
        // throwing.
        RecordScanStatus(internalScanResult);

        return waitingForArchives;
    }

    /// <summary>
    /// Applies the new result to the cached file, publishes any archive work, records the scan on
    /// the object identity, writes the process log and records a scanned-file metric, in that
    /// order.
    /// </summary>
    private async Task UpdateCacheAndPublishResults(
        ScanningData scanningData,
        CoreScanResultDto internalScanResult,
        CoreScanResult newScanResult,
        File dbFile,
        string baseUrl,
        ScanRequest scanRequest,
        bool hasExtractedFiles,
        bool waitingForArchives,
        CancellationToken cancellationToken)
    {
        // Clear remediation actions before updating the cache. If these same remediation actions are cached and then
        // applied via the sanitize endpoint, the post sanitize scan will be found due to the links on the file object,
        // but no remediation actions will be returned, rendering it impossible to show the sanitized result.
        await _objectRemediationActionRepository.DeleteByIds(new[] { scanningData.File.Id }, cancellationToken);

        // Ensure cached file is updated
        if (!await _fileCachedProvider.WriteToCacheAndFlushAsync(scanningData.File.Id, cachedFile =>
        {
            cachedFile.ScanResultId = newScanResult.Id;
            cachedFile.ScanResult = internalScanResult;
            cachedFile.ExceptionDetails = dbFile.ExceptionDetails;
            cachedFile.FileProcessingDetails.ScanCompletedTime = dbFile.ScanCompletedTime;
            // A null processing time on the DB entity is cached as 0.
            cachedFile.FileProcessingDetails.ProcessingTimeSpanMs = dbFile.ProcessingTimeSpanMs ?? 0;
            cachedFile.Progress.Upload = dbFile.ProgressUpload;
            cachedFile.Progress.Scan = dbFile.ProgressScan;
            if (waitingForArchives)
            {
                // Mirrors the held archive progress set on the DTO so cache readers see the same
                // 75.
                cachedFile.Progress.ArchiveExtraction = 75;
            }
            cachedFile.MetaDefenderCoreUrl = dbFile.MetaDefenderCoreUrl;
            cachedFile.FileTypeCategory = (FileTypeCategoryDto?)dbFile.FileTypeCategory;
            cachedFile.Extension = dbFile.Extension;
            // A fresh scan result resets these sanitization and remediation flags, in line with
            // the remediation actions deleted above.
            cachedFile.HasFailedSanitization = false;
            cachedFile.HasAppliedSanitization = false;
            cachedFile.HasAppliedRemediation = false;
        }, cancellationToken))
        {
            // A failed cache write is only logged; publishing, logging and metrics still run.
            Log.Error("Failed to update file with id: {Id} with the scan results", scanningData.File.Id);
        }

        // Publish archive results event if applicable
        await PublishArchiveResultsIfNeeded(
            scanningData,
            internalScanResult,
            newScanResult,
            baseUrl,
            scanRequest,
            hasExtractedFiles,
            cancellationToken);

        // Build workflow information
        string workflow = string.IsNullOrWhiteSpace(scanningData.Workflow.UserAgent)
            ? $"(workflow: {scanningData.Workflow.Id}, rules: [{string.Join(',', scanningData.Workflow.Rules)}])"
            : $"(workflow: {scanningData.Workflow.Id}, userAgent: {scanningData.Workflow.UserAgent}, rules: [{string.Join(',', scanningData.Workflow.Rules)}])";

        // Add scan action to object identity
        await _objectIdentityService.AddScanActionOnObjectIdentity(scanningData, cancellationToken);

        // Log file processing completion
        await _processLogService.LogFileScanned(scanningData.File, scanningData.Scan, scanningData.Storage, workflow, cancellationToken);

        // Time spent scanning excludes time spent streaming the file; for example 5000 ms of
        // processing with 1200 ms of streaming gives 3800 ms.
        long scanningDuration = scanningData.File.FileProcessingDetails.ProcessingTimeSpanMs - scanningData.File.FileProcessingDetails.StreamingTimeSpanMs;
        _metricsService.Record(() => _metricsService.RecordScannedFile(
            scanningDuration,
            scanningData.File.FileProcessingDetails.ProcessingTimeSpanMs,
            internalScanResult.FileInfo?.FileTypeDescription,
            internalScanResult.FileInfo?.FileSize,
            scanningData.Storage.Name,
            scanningData.Storage.StorageType.VendorType.ToString()));
    }

    /// <summary>
    /// Publishes a RetrieveArchiveResultsEvent only when archive result storage is enabled and the
    /// scan extracted files. Otherwise it does nothing.
    /// </summary>
    private async Task PublishArchiveResultsIfNeeded(
        ScanningData scanningData,
        CoreScanResultDto internalScanResult,
        CoreScanResult newScanResult,
        string baseUrl,
        ScanRequest scanRequest,
        bool hasExtractedFiles,
        CancellationToken cancellationToken)
    {
        // Either condition being false skips both the pending entry and the event.
        if (!EnvironmentVariable.StoreArchiveScanResults || !hasExtractedFiles)
        {
            return;
        }

        // Track this file as needing archive processing before publishing the event,
        // so the GetScanResults flow can wait for archive completion if needed
        if (EnvironmentVariable.WaitForArchiveCompletion && !EnvironmentVariable.PerformanceMode)
        {
            // Uses the same two settings as the waitingForArchives check, so a pending entry
            // exists exactly when the caller was told to wait, given extracted files.
            await AddArchivePendingEntry(scanningData.Scan.Id, scanningData.File.Id, cancellationToken);
        }

        // Null API key or session cookie are sent as empty strings; the tenant id comes from the
        // event bus tenant provider.
        var retrieveArchiveResultsEvent = new RetrieveArchiveResultsEvent
        {
            DataId = internalScanResult.DataId,
            ScanResultId = newScanResult.Id,
            Url = baseUrl,
            ApiKey = scanRequest.ApiKey ?? string.Empty,
            SessionCookie = scanRequest.SessionCookie ?? string.Empty,
            TenantId = _eventBusTenantProvider.TenantId,
            FileId = scanningData.File.Id,
            ScanId = scanningData.Scan.Id
        };

        // The event carries the stored result's Id so archive results can be linked to this scan
        // result row.
        await _eventBusService.PublishRetrieveArchiveResultsEvent(retrieveArchiveResultsEvent, cancellationToken);
    }

    /// <summary>
    /// Resolves the engine list for this scan, stores it if that combination is new, and returns
    /// the string the repository gives back for it.
    /// </summary>
    private async Task<string> SetCoreEnginesInformation(ScanningData scanningData, Dictionary<string, IEnumerable<CoreEnginesRest>> coreEnginesRest, CancellationToken cancellationToken)
    {
        IEnumerable<CoreEngine> coreEngines = null;
        if (coreEnginesRest is not null)
        {
            var mapToList = CoreEngineRestMapper.MapToCoreEngines(coreEnginesRest).ToList();
            // A list where any engine has a null id is discarded entirely rather than partly used.
            coreEngines = CoreEngineRestHelper.DoCoreEnginesHaveNullEngineId(mapToList) ? null : mapToList;
        }

        // Covers a null dictionary, a discarded list and an empty list; in each case the engines
        // are requested from the scan instance through the mediator.
        if (coreEngines == null || !coreEngines.Any())
        {
            var response = await _mediator.Send(new GetEnginesFromScanInstanceQueryRequest
            {
                ScanInstance = scanningData.ScanInstance,
                File = scanningData.File,
                SessionCookie = scanningData.File.ScanResult?.SessionCookie,
            }, cancellationToken);

            coreEngines = response.CoreEngines;
        }

        // Maps each engine to the database type, copying id, name, version, definition database
        // version and definition time.
        IEnumerable<DbCoreEngine> engines = coreEngines.Select(e => new DbCoreEngine
        {
            EngineId = e.EngineId,
            EngineName = e.EngineName,
            EngineVersion = e.EngineVersion,
            DbVersion = e.DbVersion,
            DefinitionTime = e.DefinitionTime
        });

        // The hash is computed over the mapped engines together with the tenant id, so the same
        // engines under different tenants give different hashes.
        CoreEnginesInformation engineInfo = new()
        {
            Engines = new List<DbCoreEngine>([.. engines]),
            CoreEnginesHash = engines.GetHash(tenantId: eventBusTenantProvider.TenantId),
            TenantId = eventBusTenantProvider.TenantId
        };

        // AddIfNotExists lets repeated scans with the same engine set reuse one stored record.
        return await _coreEnginesInformationRepository.AddIfNotExists(engineInfo, cancellationToken);
    }

    /// <summary>
    /// Writes the completion state onto the shared file DTO that later steps convert, persist and
    /// cache.
    /// </summary>
    private void SetCompletedScanInformationToFileDto(ScanningData scanningData, CoreScanResultDto internalScanResult)
    {
        // This can cause issues when running archived scan. The remediation actions are for the parent file. Running archived scan will use
        // data id for the archived file, which can never have remediation actions, so when attempting to get actions, they will never be returned and the archived file will be considered failed,
        scanningData.File.ObjectRemediationActions.Clear();

        // Upload and scan progress both go to 100 once a result exists.
        scanningData.File.Progress.Upload = 100;
        scanningData.File.Progress.Scan = MaxPercentage;
        // The file records which scan instance produced its result.
        scanningData.File.MetaDefenderCoreUrl = scanningData.ScanInstance.Url;
        scanningData.File.ScanResult = internalScanResult;
        scanningData.File.FileTypeCategory = ConvertToFileTypeCategoryEnum(internalScanResult.FileTypeInfo?.FileInfoExtended?.GroupId);
        // For example a type id of "PDF" is stored as "pdf"; a missing type id gives "Not
        // Available".
        scanningData.File.Extension = internalScanResult.FileTypeInfo?.FileInfoExtended?.TypeId?.ToLowerInvariant() ?? "Not Available";
        scanningData.File.FileProcessingDetails.ScanCompletedTime = _timeProvider.GetUtcNow().UtcDateTime;
        // Processing time runs from streaming start to this completion time, so it includes
        // streaming; UpdateCacheAndPublishResults subtracts streaming time again for its metric.
        scanningData.File.FileProcessingDetails.ProcessingTimeSpanMs = (long)(scanningData.File.FileProcessingDetails.ScanCompletedTime - scanningData.File.FileProcessingDetails.StreamingStartedTime).TotalMilliseconds;
        // Clears exception details left by an earlier failed attempt.
        scanningData.File.ExceptionDetails = null;
    }

    /// <summary>
    /// Maps the group id string to the DTO enum; null or any unlisted value falls to Other.
    /// </summary>
    private static FileTypeCategoryDto ConvertToFileTypeCategoryEnum(string? fileInfoFileTypeCategory)
    {
        return fileInfoFileTypeCategory switch {
            "A" => FileTypeCategoryDto.Archive,
            "AP" => FileTypeCategoryDto.Application,
            "D" => FileTypeCategoryDto.Document,
            "D_ENC" => FileTypeCategoryDto.Encrypted_Document,
            "E" => FileTypeCategoryDto.Encrypted_Archive,
            "G" => FileTypeCategoryDto.Graphic,
            "I" => FileTypeCategoryDto.Intermediate,
            "M" => FileTypeCategoryDto.Multimedia,
            "OPENSSL_ENC" => FileTypeCategoryDto.Openssl_Encrypted,
            "P" => FileTypeCategoryDto.Presentation,
            "T" => FileTypeCategoryDto.Text,
            "Z" => FileTypeCategoryDto.Compressed,
            "OTHER" => FileTypeCategoryDto.Other,
            _ => FileTypeCategoryDto.Other
        };
    }

    /// <summary>
    /// Builds the scan result row from the DB file, the raw result text and the engines hash.
    /// </summary>
    private static CoreScanResult BuildCoreScanResultSql(
        ScanningData scanningData,
        File dbFile,
        string coreScanResultString,
        string coreEnginesHash)
    {
        // A version 7 GUID is time-ordered. ResultI uses the numeric value when present, else
        // parses the Result string ignoring case; ScanResult, ProcessInfo, Result and ScanResults
        // must be non-null here, and counts are narrowed to short.
        return new CoreScanResult
        {
            Id = Guid.CreateVersion7().ToString(),
            ObjectIdentityId = dbFile.ObjectIdentityId,
            ObjectIdentityHash = dbFile.ObjectIdentityHash,
            ScanInstanceUrl = scanningData.ScanInstance.Url,
            CoreScanResult = coreScanResultString,
            CoreEnginesHash = coreEnginesHash,
            ResultI = scanningData.File.ScanResult!.ProcessInfo!.ResultI ?? Enum.Parse<ResultI>(scanningData.File.ScanResult.ProcessInfo.Result!, true),
            ScanAllResultI = (short)scanningData.File.ScanResult!.ScanResults!.ScanAllResultI,
            TotalDetections = (short?)scanningData.File.ScanResult?.ScanResults?.TotalDetections,
            Vulnerabilities = (short?)scanningData.File.ScanResult?.VulnerabilityInfo?.VulnerabilityInfoResult?.DetectedProduct?.Vulnerabilities?.Count,
            DlpVerdict = (short?)scanningData.File.ScanResult?.DlpInfo?.Verdict,
            SandboxVerdict = GetSandboxVerdict(scanningData),
            HasVulnerability = scanningData.File.ScanResult?.VulnerabilityInfo?.VulnerabilityInfoResult?.DetectedProduct?.HasVulnerability,
            TenantId = dbFile.TenantId
        };
    }

    /// <summary>
    /// A final verdict takes priority over an error code; with neither, the row gets no sandbox
    /// verdict.
    /// </summary>
    private static SandboxVerdict? GetSandboxVerdict(ScanningData scanningData)
    {
        if (scanningData.File.ScanResult?.FileScanInfo?.FinalVerdict != null)
            return MapSandboxVerdict(scanningData);

        if (scanningData.File.ScanResult?.FileScanInfo?.ErrorCode != null)
            return SandboxVerdict.SandboxError;

        return null;
    }

    /// <summary>
    /// Map sandbox verdict from string to SandboxVerdict enum
    /// </summary>
    /// <param name="scanningData"></param>
    /// <returns></returns>
    private static SandboxVerdict? MapSandboxVerdict(ScanningData scanningData)
    {
        // Both "NO_THREAT_DETECTED" and "NO_THREAT" map to Benign, while "BENIGN" maps to
        // Innocent; any other string, or a null verdict, gives null.
        return scanningData.File.ScanResult?.FileScanInfo?.FinalVerdict?.Verdict switch {
            "NO_THREAT_DETECTED" => SandboxVerdict.Benign,
            "NO_THREAT" => SandboxVerdict.Benign,
            "MALICIOUS" => SandboxVerdict.Malicious,
            "LIKELY_MALICIOUS" => SandboxVerdict.LikelyMalicious,
            "SUSPICIOUS" => SandboxVerdict.Suspicious,
            "BENIGN" => SandboxVerdict.Innocent,
            "UNKNOWN" => SandboxVerdict.Unknown,
            _ => null
        };
    }

    /// <summary>
    /// Only the timeout is set; other settings keep their defaults.
    /// </summary>
    private static ScanSettings CreateScanSettings(ScanInstanceDto scanInstance) => new()
    {
        ScanTimeout = scanInstance.Timeout
    };

    /// <summary>
    /// Record threat metrics for main file detections found in the scan result.
    /// </summary>
    /// <param name="result">The CoreScanResultDto containing scan results</param>
    /// <remarks>
    /// This method iterates through the scan details and records metrics for each detected threat.
    /// Only threats with a non-empty ThreatFound value are recorded.
    /// </remarks>
    public void RecordThreatsFound(CoreScanResultDto result)
    {
        // Returns when the overall result is 0 or there are no scan details; with ScanResults null
        // the first test is false and the second returns.
        if (result.ScanResults?.ScanAllResultI == 0 || result.ScanResults?.ScanDetails == null)
        {
            return;
        }

        foreach (var engine in result.ScanResults.ScanDetails)
        {
            // Copied to locals so the deferred metric lambda captures this engine's values.
            string threatFoundName = engine.ThreatFound;
            string engineName = engine.EngineName;

            // Skip if no threat was actually found
            if (string.IsNullOrWhiteSpace(threatFoundName))
                continue;

            // One metric per engine that reported a threat, so two engines naming threats for one
            // file record two entries.
            _metricsService.Record(() => _metricsService.RecordThreatsFound(
                threatName: threatFoundName,
                engineName: engineName));
        }
    }

    /// <summary>
    /// Record file scan status metrics for the scan result.
    /// </summary>
    /// <param name="result">The CoreScanResultDto containing scan results</param>
    /// <remarks>
    /// This method records metrics for the file scan status, including the scan result and blocked reason.
    /// It also processes any DLP hits to record sensitive data matches.
    /// </remarks>
    private void RecordScanStatus(CoreScanResultDto result)
    {
        // DLP hits are serialized and parsed back into a JsonNode so RecordSensitiveData can read
        // them as generic JSON; a JsonException is logged as a warning and only the DLP step is
        // skipped.
        JsonNode? hitsNode = null;
        try
        {
            if (result.DlpInfo is not null)
            {
                hitsNode = JsonNode.Parse(JsonSerializer.Serialize(result.DlpInfo.Hits));
            }
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "Invalid JSON when parsing block reason details");
        }

        if (hitsNode is not null)
        {
            RecordSensitiveData(hitsNode);
        }
        
        // The status metric is recorded only when a result string exists; the blocked reason is
        // passed as is and may be null.
        if (result.ProcessInfo?.Result is not null)
        {
            string scanResult = result.ProcessInfo.Result;
            string blockedReason = result.ProcessInfo.BlockedReason;
            _metricsService.Record(() => _metricsService.FileScanStatus(
                scanResult: scanResult,
                blockingReason: blockedReason));
        }
    }

    /// <summary>
    /// Expects an object whose values are objects with a DisplayName and a Hits array. For example
    /// an entry with DisplayName "Card" and three items in Hits records 3 hits for "Card". Entries
    /// of any other shape are skipped.
    /// </summary>
    private void RecordSensitiveData(JsonNode hits, Dictionary<string, object>? attributes = null)
    {
        if (hits is not JsonObject hitsObject)
        {
            return;
        }
        
        // Iterates over a list copy of the object's properties.
        foreach (var entry in hitsObject.AsObject().ToList())
        {
            if (entry.Value is JsonObject valueObject)
            {
                if (valueObject.TryGetPropertyValue("DisplayName", out JsonNode? displayName) &&
                    valueObject.TryGetPropertyValue("Hits", out JsonNode? displayHits) &&
                    displayHits is JsonArray displayHitsArray)
                {
                    string displayNameStr = displayName?.ToString() ?? string.Empty;
                    int hitCount = displayHitsArray.Count;
                    _metricsService.Record(() => _metricsService.RecordSensitiveData(
                        hits: hitCount,
                        dataType: displayNameStr,
                        attributes: attributes));
                }
            }
        }
    }

    /// <summary>
    /// Add an entry to CacheMain hash set that tracks files in a scan with pending archive results.
    /// Used to determine scan completion when WAIT_FOR_ARCHIVE_COMPLETION is enabled in Redis/NCache mode.
    /// </summary>
    /// <remarks>
    /// Uses a deterministic cache key based solely on scanId. If another scan completes with the same scanId,
    /// any leftover entries will be cleaned up by the TTL (ArchivePendingCacheExpirationHours).
    /// This is extremely unlikely since scanIds are UUIDs.
    /// </remarks>
    private async Task AddArchivePendingEntry(string scanId, string fileId, CancellationToken cancellationToken)
    {
        // A hash service is created for each call.
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        // The key depends only on the scan id, so all files of one scan share one hash; scan "s1"
        // uses "ArchivePending-s1".
        string archivePendingKey = $"ArchivePending-{scanId}";
        // Sliding expiration means each write to the key extends its lifetime by the configured
        // number of hours.
        var cacheOptions = new jalridex.mdss.caching.CacheOptions
        {
            ExpirationType = jalridex.mdss.caching.ExpirationType.Sliding,
            ExpirationTimeSpan = TimeSpan.FromHours(EnvironmentVariable.ArchivePendingCacheExpirationHours)
        };

        // Stores the file id as a field with the value "processing" under the scan's key.
        bool result = await cacheHashService.HashSet(
            archivePendingKey,
            fileId,
            "processing",
            cacheOptions,
            cancellationToken);

        // A failed write is logged and not thrown, so the scan continues but will not wait on this
        // file.
        if (!result)
        {
            Log.Warning("Failed to add archive pending entry for file {FileId} in scan {ScanId}; scan will not wait for archive completion for this file", fileId, scanId);
            return;
        }

        Log.Information("Added archive pending entry for file {FileId} in scan {ScanId}", fileId, scanId);
    }
}
