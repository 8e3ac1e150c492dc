/*
 * Starts processing one or more files on a named storage, with the steps shared by every storage
 * kind. Execute passes control to ProcessFile. ProcessFile first gets prerequisites: a license
 * check, the storage looked up by name, and the storage's ProcessFile scan, which is found or
 * created. It then asks the subclass to validate every requested item. For each validated item it
 * stores a file record, builds discovery details and publishes a StartSingleFileDiscoveryEvent.
 * Failures come back as a ProcessFileDto rather than an exception: prerequisite failures return
 * one directly, and subclass failures are raised as ProcessFilePathException and caught here.
 */
using MongoDB.Bson;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    using File = jalridex.mdcs.models.File;

    /// <summary>
    /// Abstract command class for processing a file. Means you can start scanning a new file (event if it is a new version of an existing one)
    /// </summary>
    internal abstract class ProcessFileCommand : IProcessFileCommand
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;
        private readonly IGetLicenseValidationQuery _getLicenseValidationQuery;
        private readonly IEventBusService _eventBus;
        private readonly IFileProvider _fileProvider;
        /// <summary>
        /// Shared parameters object. ProcessFile and LicenseCheck both read its StorageName, and
        /// subclasses cast the same instance to their own parameter type.
        /// </summary>
        private readonly ProcessFileParametersBase _processFileParameters;
        /// <summary>
        /// Protected so subclasses can build a storage-specific validator inside their own
        /// validation steps.
        /// </summary>
        protected readonly IStorageValidatorFactory StorageValidatorFactory;
        private readonly ILicenseStorageTypeValidationFactory _licenseStorageTypeValidationFactory;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before the
        /// object exists.
        /// </summary>
        internal ProcessFileCommand(IGetLicenseValidationQuery getLicenseValidationQuery,
            IStorageProvider storageProvider,
            IFileProvider fileProvider, IScanProvider scanProvider, IEventBusService eventBus,
            IStorageValidatorFactory storageValidatorFactory, ProcessFileParametersBase processFileParameters,
            ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _getLicenseValidationQuery = getLicenseValidationQuery ?? throw new ArgumentNullException(nameof(getLicenseValidationQuery));
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            StorageValidatorFactory = storageValidatorFactory ?? throw new ArgumentNullException(nameof(storageValidatorFactory));
            _processFileParameters = processFileParameters ?? throw new ArgumentNullException(nameof(processFileParameters));
            _licenseStorageTypeValidationFactory = licenseStorageTypeValidationFactory ?? throw new ArgumentNullException(nameof(licenseStorageTypeValidationFactory));
        }

        /// <summary>
        /// Route handler called when the user requests to process a file
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for async operations</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public async Task<ProcessFileDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before any database or license work begins.
            cancellationToken.ThrowIfCancellationRequested();
            var result = await ProcessFile(cancellationToken).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Because every validation result is produced before the loop, one failing item stops the
        /// run before any file record is created or any event is published.
        /// </summary>
        private async Task<ProcessFileDto> ProcessFile(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Prerequisites run in the order license, storage, scan, so a license failure is
                // reported even when the storage name is also unknown.
                var resultProcessFilePrerequisitesData = await GetProcessFilePrerequisites(_processFileParameters
                    .StorageName, cancellationToken).ConfigureAwait(false);
                // An Error result already carries the response DTO (a license failure or storage
                // not found), so it is returned unchanged.
                if (resultProcessFilePrerequisitesData.Result == ProcessFilePrerequisitesData.ResultType.Error)
                {
                    return resultProcessFilePrerequisitesData.ProcessFileDto;
                }

                // The subclass decides which items to validate; a failed item surfaces as a
                // ProcessFilePathException and skips the loop entirely.
                var validationResults = await GetValidationResults(resultProcessFilePrerequisitesData,
                    cancellationToken).ConfigureAwait(false);

                // Ids are collected in the same order as the validation results, one per requested
                // item.
                var fileIds = new List<string>();
                foreach (var validationResult in validationResults)
                {
                    // The record is stored first so that its Id can go into the discovery details
                    // that the event carries.
                    var file = await CreateFileEntry(resultProcessFilePrerequisitesData.Scan.Id, validationResult,
                        cancellationToken).ConfigureAwait(false);

                    var fileDiscoveryDetails = CreateFileDiscoveryDetails(file, validationResult);

                    // Publish event for discovery of the file
                    await StartScan(resultProcessFilePrerequisitesData.Scan, fileDiscoveryDetails, cancellationToken)
                        .ConfigureAwait(false);

                    // Added only after the event is published; if publishing throws, the exception
                    // escapes and the stored record is not reported.
                    fileIds.Add(file.Id);
                }

                // An empty validation list still yields Success, with an empty FileIds list.
                return new ProcessFileDto
                {
                    Result = ProcessFileDto.ResultType.Success,
                    FileIds = fileIds,
                    ResponseKey = "REST_API_MSG_STARTED_PROCESSING_FILE",
                    ResponseMessage = "Started processing file"
                };
            }
            catch (ProcessFilePathException e)
            {
                // Only ProcessFilePathException is turned into a response; other exceptions,
                // including ArgumentOutOfRangeException from LicenseCheck, reach the caller.
                return e.Response;
            }
        }

        /// <summary>
        /// Returns null for an unknown name; GetProcessFilePrerequisites turns that into a
        /// storage-not-found response.
        /// </summary>
        private async Task<Storage> GetStorageFromDatabase(string storageName, CancellationToken cancellationToken)
        {
            var storage = await _storageProvider.GetByName(storageName, cancellationToken).ConfigureAwait(false);
            return storage;
        }

        /// <summary>
        /// Each storage has one ProcessFile scan, which is reused for every request. It is created
        /// only when the lookup by storage id and ScanType.ProcessFile finds none.
        /// </summary>
        private async Task<Scan> GetProcessFileScan(Storage storage, CancellationToken cancellationToken)
        {
            var scan = await _scanProvider
                .GetOneByScanTypeAndStorage(storage.Id, ScanType.ProcessFile, cancellationToken)
                .ConfigureAwait(false);
            if (scan != null) return scan;

            // The new scan starts with DiscoveryState NotStarted, ScanningState Cancelled and
            // StartTime set to now in UTC. Its Id is generated locally so it is known before Add
            // stores it.
            scan = new Scan
            {
                ScanType = ScanType.ProcessFile,
                DiscoveryState = DiscoveryState.NotStarted,
                Id = ObjectId.GenerateNewId().ToString(),
                ScanningState = ScanningState.Cancelled,
                StorageId = storage.Id,
                StartTime = DateTime.UtcNow
            };

            // Save the scan in database
            await _scanProvider.Add(scan, cancellationToken).ConfigureAwait(false);

            return scan;
        }

        /// <summary>
        /// Maps the license validation result to a ProcessFileDto, where Success means processing
        /// may go on. The storage is loaded here as well because two of the cases need its protocol
        /// type.
        /// </summary>
        private async Task<ProcessFileDto> LicenseCheck(CancellationToken cancellationToken)
        {
            var licenseValidationResponse = await _getLicenseValidationQuery.Execute(cancellationToken).ConfigureAwait(false);
            var storage = await _storageProvider.GetByName(_processFileParameters.StorageName, cancellationToken).ConfigureAwait(false);

            switch (licenseValidationResponse.ValidationResult)
            {
                // The key and message from the license response are passed through unchanged
                // instead of using fixed texts.
                case LicenseValidationDto.ValidationResultType.CommunicationError:
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.FailedLicenseIssue,
                        ResponseKey = licenseValidationResponse.ResponseKey,
                        ResponseMessage = licenseValidationResponse.ResponseMessage,
                    };
                case LicenseValidationDto.ValidationResultType.NotFound:
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.FailedLicenseIssue,
                        ResponseKey = "REST_API_MSG_LICENSE_PRODUCT_NOT_ACTIVATED",
                        ResponseMessage = "The product is not activated. Please add a license"
                    };
                case LicenseValidationDto.ValidationResultType.Expired:
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.FailedLicenseIssue,
                        ResponseKey = "REST_API_MSG_LICENSE_EXPIRED",
                        ResponseMessage = "The product is not activated. The license has expired"
                    };
                // A user-limit failure is overridden when the storage exists and the validator for
                // its protocol type reports IsValid, jumping to the Valid case. With a null
                // storage the failure response is returned.
                case LicenseValidationDto.ValidationResultType.UserLimitExceeded:
                    if (storage != null && _licenseStorageTypeValidationFactory.CreateLicenseStorageTypeValidator(licenseValidationResponse, storage.StorageType.ProtocolType)
                        .IsValid())
                        goto case LicenseValidationDto.ValidationResultType.Valid;
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.FailedLicenseIssue,
                        ResponseKey = "REST_API_MSG_USER_LIMIT_EXCEEDED",
                        ResponseMessage = "User limit exceeded for storage"
                    };
                // Same override as the user-limit case: a valid protocol-specific check on an
                // existing storage turns the user-count fetch error into Success.
                case LicenseValidationDto.ValidationResultType.ErrorWhileFetchingUsersCount:
                    if (storage != null && _licenseStorageTypeValidationFactory.CreateLicenseStorageTypeValidator(licenseValidationResponse, storage.StorageType.ProtocolType)
                        .IsValid())
                        goto case LicenseValidationDto.ValidationResultType.Valid;
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.FailedLicenseIssue,
                        ResponseKey = "REST_API_MSG_LICENSE_VALIDATION_FAILED_USER_COUNT_FETCH_FAILED",
                        ResponseMessage = "License validation failed because fetching user count for the requested storage has failed"
                    };
                // Success carries no key or message; GetProcessFilePrerequisites only checks
                // Result.
                case LicenseValidationDto.ValidationResultType.Valid:
                    return new ProcessFileDto
                    {
                        Result = ProcessFileDto.ResultType.Success
                    };
                // Any other enum value throws, and ProcessFile does not catch it.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shared helper for the subclasses' CreateFileEntry. It builds a record in the InProgress
        /// state with empty Progress, default processing details and DiscoveryStarted set to the
        /// current UTC time, stores it, then returns it.
        /// </summary>
        protected async Task<File> CreateFile(string scanId, string name, string path, long size,
            string hash,
            FileOwner fileOwner, DateTime createdDateTime, DateTime lastModifiedDateTime,
            FileSource fileSource, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var file = new File
            {
                Id = ObjectId.GenerateNewId().ToString(),
                ScanId = scanId,
                Progress = new Progress(),
                ProcessingState = ProcessingState.InProgress,
                Name = name,
                Size = size,
                Path = path,
                Hash = hash,
                FileOwner = fileOwner,
                Created = createdDateTime,
                LastModified = lastModifiedDateTime,
                DiscoveryStarted = DateTime.UtcNow,
                FileProcessingDetails = FileProcessingDetails.Default,
                FileSource = fileSource
            };

            // Save the file in database
            await _fileProvider.AddFile(file, cancellationToken).ConfigureAwait(false);
            return file;
        }

        /// <summary>
        /// Returns Error with a ready response on the first failed step, or Success carrying both
        /// the storage and the scan that ProcessFile and the subclasses use.
        /// </summary>
        private async Task<ProcessFilePrerequisitesData> GetProcessFilePrerequisites(
            string storageName, CancellationToken cancellationToken)
        {
            var licenseCheckResult = await LicenseCheck(cancellationToken).ConfigureAwait(false);
            // Any Result other than Success counts as a failure, and the license DTO is returned
            // as it is.
            if (licenseCheckResult.Result != ProcessFileDto.ResultType.Success)
            {
                return new ProcessFilePrerequisitesData
                {
                    Result = ProcessFilePrerequisitesData.ResultType.Error,
                    ProcessFileDto = licenseCheckResult
                };
            }

            // Looked up a second time, independently of the lookup inside LicenseCheck.
            var storage = await GetStorageFromDatabase(storageName, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return new ProcessFilePrerequisitesData
                {
                    Result = ProcessFilePrerequisitesData.ResultType.Error,
                    ProcessFileDto = ProcessFileDto.GetProcessFileDtoFailedStorageNotFound()
                };
            }

            // Runs only after license and storage both pass, so a scan is never created for an
            // unlicensed or unknown storage.
            var scan = await GetProcessFileScan(storage, cancellationToken).ConfigureAwait(false);

            return new ProcessFilePrerequisitesData
            {
                Result = ProcessFilePrerequisitesData.ResultType.Success,
                Storage = storage,
                Scan = scan
            };
        }

        /// <summary>
        /// Returns the publish task directly; ProcessFile awaits it, so publish failures surface
        /// inside the loop.
        /// </summary>
        private Task StartScan(Scan scan, FileDiscoveryDetails details, CancellationToken cancellationToken)
        {
            return _eventBus.Publish(new StartSingleFileDiscoveryEvent { ScanId = scan.Id, FileDetails = details },
                cancellationToken);
        }

        /// <summary>
        /// Subclass hook that turns one validation result into a stored file record, normally
        /// through CreateFile.
        /// </summary>
        protected abstract Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult,
            CancellationToken cancellationToken);

        /// <summary>
        /// Subclass hook that validates every requested item. It must throw
        /// ProcessFilePathException to fail with a response.
        /// </summary>
        protected abstract Task<List<StorageValidationResult>> GetValidationResults(
            ProcessFilePrerequisitesData processFilePrerequisitesData, CancellationToken cancellationToken);

        /// <summary>
        /// Subclass hook that builds the storage-specific payload for
        /// StartSingleFileDiscoveryEvent, linked to the stored record.
        /// </summary>
        protected abstract FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult);
    }
}
