/*
 * Records discovered objects as file or file-version entries, looks up existing ones, and resets
 * or fails their processing state. Each create method builds a database record from the object
 * information and the event bus tenant id, then turns it into a DTO. It emits a discovery-finished
 * process log event, stores the record through a repository and normally writes the DTO to the
 * write-through cache keyed by the record id. Lookups try the file repository first and fall back
 * to the file version repository when no file matches. The reset and failure methods clear scan,
 * remediation and sanitization results on the passed DTO, delete its remediation actions, then
 * write it to the cache and flush it to the database.
 */
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdcs.logging.client;
using Serilog;

namespace jalridex.mdss.discovery.service
{
    /// <summary>
    /// Holds no per-call state beyond its injected dependencies; every method works only on the
    /// DTOs, ids and token passed in.
    /// </summary>
    internal sealed class ObjectEntryService : IObjectEntryService
    {
        /// <summary>
        /// Starts the spans that wrap the create, clear and failure methods; the returned span may
        /// be null, so each dispose uses a null-conditional call.
        /// </summary>
        private ITraceService _traceService;

        private readonly IFileRepository _fileRepository;
        private readonly IFileVersionRepository _fileVersionRepository;
        private readonly IObjectRemediationActionRepository _objectRemediationActionRepository;
        private readonly IProcessLogService _processLogService;
        /// <summary>
        /// Write-through cache of FileDto keyed by record id; it also receives FileVersionDto
        /// values, so the version DTO must be assignable to FileDto.
        /// </summary>
        private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider;
        /// <summary>
        /// Supplies the tenant id stamped on each new file and file version record.
        /// </summary>
        private readonly IEventBusTenantProvider _eventBusTenantProvider;

        public ObjectEntryService(IWriteThroughCachedProvider<FileDto> fileCachedProvider,
            IFileRepository fileRepository,
            IFileVersionRepository fileVersionRepository,
            IObjectRemediationActionRepository objectRemediationActionRepository,
            IProcessLogService processLogService,
            ITraceService traceService,
            IEventBusTenantProvider eventBusTenantProvider)
        {
            _traceService = traceService;
            _fileRepository = fileRepository;
            _fileVersionRepository = fileVersionRepository;
            _objectRemediationActionRepository = objectRemediationActionRepository;
            _processLogService = processLogService;
            _fileCachedProvider = fileCachedProvider;
            _eventBusTenantProvider = eventBusTenantProvider;
        }

        /// <summary>
        /// Creates a file entry and adds it to the scan
        /// </summary>
        public async Task<FileDto> CreateFileEntry(ScanDto scan,
            NewStorage storage,
            ScanWorkflowSnapshotDto? scanWorkflowSnapshotDto,
            ObjectInformation objectInformation,
            string objectIdentityId,
            string objectIdentityHash,
            CancellationToken cancellationToken = default)
        {
            // Cancellation is checked here before any span or write starts; after this, the token
            // only takes effect through the awaited calls that receive it.
            cancellationToken.ThrowIfCancellationRequested();

            var tracer = _traceService.StartActiveSpan("CreateObjectEntry");

            try
            {
                // The DTO is derived from the database record, so both carry the same id, which is
                // used below as the cache key.
                var fileDb = ObjectConverter.ToFileDb(objectInformation, scanWorkflowSnapshotDto, storage.Id, objectIdentityId, objectIdentityHash, _eventBusTenantProvider.TenantId);
                var fileDto = fileDb.ToFileDto();

                // The discovery-finished event is sent before the record is stored; if AddFile
                // throws, the event has already gone out and no cache entry is written.
                await _processLogService.LogFileDiscoveryFinishedEvent(fileDto, scan, storage, cancellationToken);

                await _fileRepository.AddFile(fileDb, cancellationToken);
                // The cache write follows the repository insert, so a DTO reaches the cache only
                // after its record was added without error.
                await _fileCachedProvider.WriteToCache(fileDb.Id, fileDto, cancellationToken);

                var logData = fileDto.GetLogInfo();
                Log.Information($"File {logData.Template} discovered", logData.DataObjects);

                return fileDto;
            }
            finally
            {
                // Disposing in finally ends the span whether the method returns or throws.
                tracer?.Dispose();
            }
        }

        /// <summary>
        /// Creates a file entry for a skipped file
        /// </summary>
        public async Task<FileDto> CreateFileSkippedEntry(ScanDto scan,
            NewStorage storage,
            ScanWorkflowSnapshotDto? scanWorkflowSnapshotDto,
            ObjectInformation objectInformation,
            ObjectIdentityDto objectIdentity,
            CoreScanResult coreScanResult,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var tracer = _traceService.StartActiveSpan("CreateObjectEntry");

            try
            {
                // The stored scan result JSON is first read in its REST shape. If that parse
                // yields a DataId, it is converted with ToCoreScanResult. If DataId is missing or
                // the parse returns null, the same JSON is parsed again directly as
                // CoreScanResultDto.
                var coreScanResultRest = JsonParser<CoreScanResultRest>.Deserialize(coreScanResult.CoreScanResult!);
                var coreScanResultDto = coreScanResultRest?.DataId != null
                    ? coreScanResultRest.ToCoreScanResult()
                    : JsonParser<CoreScanResultDto>.Deserialize(coreScanResult.CoreScanResult!);

                var fileDb = ObjectConverter.ToSkippedFileDb(objectInformation, objectIdentity, coreScanResultDto, coreScanResult, scanWorkflowSnapshotDto, storage.Id, _eventBusTenantProvider.TenantId);
                // The REST-shaped result, which may be null, is passed to the DTO conversion as
                // well, so the skipped entry's DTO is built with it.
                var fileDto = fileDb.ToFileDto(coreScanResultRest);

                await _processLogService.LogFileDiscoveryFinishedEvent(fileDto, scan, storage, cancellationToken);

                await _fileRepository.AddFile(fileDb, cancellationToken);

                // For EXPERIMENTAL_SKIP_SCAN_METADATA_HASH_LOOKUP feature: don't update the cache because uploader will do it instead and
                // it can happen that the entry is read from cache before it's updated with the scan
                // result, which can cause a crash due to trying to do a cache write operation with the DTO where the scan result is still null.
                if (!EnvironmentVariable.ExperimentalMetadataHashLookupScanning)
                {
                    await _fileCachedProvider.WriteToCache(fileDb.Id, fileDto, cancellationToken);
                }

                var logData = fileDto.GetLogInfo();
                Log.Information($"File {logData.Template} discovered", logData.DataObjects);

                return fileDto;
            }
            finally
            {
                tracer?.Dispose();
            }
        }

        /// <summary>
        /// Creates a file version entry and adds it to the scan
        /// </summary>
        public async Task<FileVersionDto> CreateFileVersionEntry(ScanDto scan,
            NewStorage storage,
            ScanWorkflowSnapshotDto? scanWorkflowSnapshotDto,
            ObjectInformation objectInformation,
            string objectIdentityId,
            string objectIdentityHash,
            DateTime? fileScanCompletedTime = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The span is disposed by the using declaration when the method exits, including when
            // it throws, instead of by an explicit finally.
            using var tracer = _traceService.StartActiveSpan("CreateFileVersionEntry");

            // The object's own Id is passed next to the object information. The snapshot id is
            // null when no snapshot is given, and the scan completion time stays null unless the
            // caller supplies it.
            var fileVersionDb = ObjectConverter.ToFileVersionDb(objectInformation, objectInformation.Id, fileScanCompletedTime, scanWorkflowSnapshotDto?.Id, storage.Id, objectIdentityId, objectIdentityHash, tenantId : _eventBusTenantProvider.TenantId);
            var fileVersionDto = fileVersionDb.ToFileVersionDto();

            await _processLogService.LogFileDiscoveryFinishedEvent(fileVersionDto, scan, storage, cancellationToken);

            await _fileVersionRepository.AddFileVersion(fileVersionDb, cancellationToken);
            // The version DTO goes into the same file cache, keyed by the version record id.
            await _fileCachedProvider.WriteToCache(fileVersionDb.Id, fileVersionDto, cancellationToken);

            var logData = fileVersionDto.GetLogInfo();
            Log.Information($"File version {logData.Template} discovered", logData.DataObjects);

            return fileVersionDto;
        }

        /// <summary>
        /// Gets an existing file entry by url and hash
        /// </summary>
        public async Task<FileDto?> GetObjectEntry(string filePath, string hash, CancellationToken cancellationToken = default)
        {
            // Files take precedence: the version repository is queried only when no file matches
            // the path and hash, and null is returned when neither matches.
            var file = (await _fileRepository.GetByPathAndHash(filePath, hash, cancellationToken)).ToFileNullable();
            if (file is null)
            {
                return (await _fileVersionRepository.GetByUrlAndHash(filePath, hash, cancellationToken)).ToFileVersionNullable();
            }

            return file;
        }

        /// <summary>
        /// Gets an existing file entry by scanid, url and hash
        /// </summary>
        public async Task<FileDto?> GetObjectEntryInScanId(string scanId, string filePath, string hash, CancellationToken cancellationToken = default)
        {
            // Uses the same fallback as GetObjectEntry, but both queries are narrowed to the given
            // scan id.
            var file = (await _fileRepository.GetByScanIdAndPathAndHash(scanId, filePath, hash, cancellationToken)).ToFileNullable();
            if (file is null)
            {
                return (await _fileVersionRepository.GetByScanIdAndUrlAndHash(scanId, filePath, hash, cancellationToken)).ToFileVersionNullable();
            }
            return file;
        }

        /// <summary>
        /// Gets the last file entry by object identity ID and scan ID
        /// </summary>
        public async Task<FileDto?> GetFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = default)
        {
            // Only the file repository is queried here; file versions are not consulted, and null
            // is returned when nothing matches.
            return (await _fileRepository.GetLastFileByObjectIdentityIdAndScanId(objectIdentityId, scanId, cancellationToken)).ToFileNullable();
        }

        /// <summary>
        /// Clean the object due to failing rules
        /// </summary>
        public async Task ClearObjectFailedProperties(FileDto objectFile, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var tracer = _traceService.StartActiveSpan("RemovedObjectFromDatabase");

            // DiscoveryStarted gets the current UTC time, and DiscoveryStartedDaySec gets the
            // start of that UTC day in Unix seconds. For example, a time 90,000 seconds after the
            // epoch is 3,600 seconds past midnight, so the day value is 86,400.
            var now = DateTime.UtcNow;
            var utcMidnight = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0, DateTimeKind.Utc);
            var discoveryStartedDaySec = new DateTimeOffset(utcMidnight).ToUnixTimeSeconds();

            // The scan, upload, sanitization and remediation results are reset so the object reads
            // as freshly queued. ResetObjectProcessing resets the same fields, so a new result
            // field has to be cleared in both places.
            objectFile.ObjectRemediationActions = [];
            objectFile.ProcessingState = ProcessingState.Queued;
            objectFile.Progress.Scan = 0;
            objectFile.Progress.Upload = 0;
            objectFile.SkippedScan = false;
            objectFile.ExceptionDetails = null;
            objectFile.HasAppliedRemediation = false;
            objectFile.HasAppliedSanitization = false;
            objectFile.HasFailedSanitization = false;
            objectFile.CoreEngines = [];
            objectFile.CoreScanResultDto = null;
            objectFile.MetaDefenderCoreUrl = null;
            objectFile.ScanResult = null;
            objectFile.ScanResultId = null;
            objectFile.DiscoveryStarted = now;
            objectFile.DiscoveryStartedDaySec = discoveryStartedDaySec;

            // Clear the scan workflow properties in case there was a restore from quarantine and a new on-demand scan is to be enqueued
            objectFile.ScanWorkflowSnapshotId = null;
            // Remediation actions are deleted by the object's id, matching the emptied
            // ObjectRemediationActions list on the DTO.
            await _objectRemediationActionRepository.DeleteByIds([objectFile.Id], cancellationToken);

            // The cached entry is dropped and rewritten from this DTO, then flushed so the
            // database receives the cleared state. The flush result is ignored here, unlike in
            // ResetObjectProcessing.
            await _fileCachedProvider.InvalidateEntry(objectFile.Id, cancellationToken);
            await _fileCachedProvider.WriteToCache(objectFile.Id, objectFile, cancellationToken);
            await _fileCachedProvider.FlushToDatabaseAsync(objectFile.Id, cancellationToken);
            tracer?.Dispose();
        }

        /// <summary>
        /// Set file as Failed
        /// </summary>
        public async Task SetObjectEntryAsFailed(FileDto objectFile, Exception exception, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var tracer = _traceService.StartActiveSpan("SetObjectEntryAsFailed");

            try
            {
                // Unlike the clearing methods, this keeps the discovery times and scan workflow
                // snapshot as they were, and no cache invalidation precedes the write.
                objectFile.ObjectRemediationActions = [];
                objectFile.ProcessingState = ProcessingState.Failed;
                // Only the message and stack trace are kept, serialized as JSON; the stack trace
                // is null for an exception that was never thrown.
                objectFile.ExceptionDetails = JsonSerializer.Serialize(new ObjectExceptionDetailsDto()
                {
                    ExceptionMessage = exception.Message,
                    StackTrace = exception.StackTrace
                });
                objectFile.Progress.Scan = 0;
                objectFile.Progress.Upload = 0;
                objectFile.SkippedScan = false;
                objectFile.HasAppliedRemediation = false;
                objectFile.HasAppliedSanitization = false;
                objectFile.HasFailedSanitization = false;
                objectFile.CoreEngines = [];
                objectFile.CoreScanResultDto = null;
                objectFile.MetaDefenderCoreUrl = null;
                objectFile.ScanResult = null;
                objectFile.ScanResultId = null;

                await _objectRemediationActionRepository.DeleteByIds([objectFile.Id], cancellationToken);

                // The write changes the cached copy only; the flush then stores the failed state.
                await _fileCachedProvider.WriteToCache(objectFile.Id, objectFile, cancellationToken);
                await _fileCachedProvider.FlushToDatabaseAsync(objectFile.Id, cancellationToken);
            }
            finally
            {
                tracer?.Dispose();
            }
        }

        /// <summary>
        /// Requeues an object under the given scan workflow snapshot and returns the bool produced
        /// by FlushToDatabaseAsync for its id.
        /// </summary>
        public async Task<bool> ResetObjectProcessing(FileDto fileDto, ScanWorkflowSnapshotDto scanWorkflowSnapshotDto, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var now = DateTime.UtcNow;
            var utcMidnight = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0, DateTimeKind.Utc);
            var discoveryStartedDaySec = new DateTimeOffset(utcMidnight).ToUnixTimeSeconds();

            fileDto.ObjectRemediationActions = [];
            fileDto.ProcessingState = ProcessingState.Queued;
            fileDto.Progress.Scan = 0;
            fileDto.Progress.Upload = 0;
            fileDto.SkippedScan = false;
            fileDto.ExceptionDetails = null;
            fileDto.HasAppliedRemediation = false;
            fileDto.HasAppliedSanitization = false;
            fileDto.HasFailedSanitization = false;
            fileDto.CoreEngines = [];
            fileDto.CoreScanResultDto = null;
            fileDto.MetaDefenderCoreUrl = null;
            fileDto.ScanResult = null;
            fileDto.ScanResultId = null;
            fileDto.DiscoveryStarted = now;
            fileDto.DiscoveryStartedDaySec = discoveryStartedDaySec;
            // Unlike ClearObjectFailedProperties, which nulls the snapshot id, this binds the
            // object to the given snapshot; a null snapshot argument throws here, after the
            // earlier fields have already been reset on the DTO.
            fileDto.ScanWorkflowSnapshotId = scanWorkflowSnapshotDto.Id;

            await _objectRemediationActionRepository.DeleteByIds([fileDto.Id], cancellationToken);

            await _fileCachedProvider.InvalidateEntry(fileDto.Id, cancellationToken);
            await _fileCachedProvider.WriteToCache(fileDto.Id, fileDto, cancellationToken);
            return await _fileCachedProvider.FlushToDatabaseAsync(fileDto.Id, cancellationToken);
        }
    }
}
