/*
 * Supplies the OneDrive steps for the shared file-processing flow. The parameters' FilterType
 * selects the input: ByUser and ByGroup read file paths from Items, while ByIds reads file and
 * drive id pairs from OneDriveIdsCollection. Each item is checked in turn by a OneDrive validator
 * built from the storage. The first failure, whether an empty path, a Graph error or an
 * unsuccessful result, ends the run with a ProcessFilePathException. Each successful result
 * carries the drive item, owner and drive id, which CreateFileEntry and CreateFileDiscoveryDetails
 * read later.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using Storage = jalridex.mdcs.models.Storage;

namespace jalridex.mdcs.api.gateway
{
    using File = jalridex.mdcs.models.File;

    /// <summary>
    /// Command class for processing a file. Means you can start scanning a new file (event if it is a new version of an existing one)
    /// </summary>
    internal sealed class ProcessOneDriveFileCommand : ProcessFileCommand
    {
        /// <summary>
        /// The same object as the base parameters, typed to reach the OneDrive fields FilterType,
        /// Items and OneDriveIdsCollection.
        /// </summary>
        private readonly ProcessOneDriveFileParameters _processOneDriveFileParameters;

        public ProcessOneDriveFileCommand(IGetLicenseValidationQuery getLicenseValidationQuery,
            IStorageProvider storageProvider,
            IScanProvider scanProvider,
            IFileProvider fileProvider,
            IEventBusService eventBus,
            IStorageValidatorFactory storageValidatorFactory,
            ProcessFileParametersBase processFileParameters,
            ILicenseStorageTypeValidationFactory licenseStorageTypeValidationFactory) : base(
            getLicenseValidationQuery, storageProvider, fileProvider, scanProvider, eventBus,
            storageValidatorFactory, processFileParameters, licenseStorageTypeValidationFactory)
        {
            // The cast throws InvalidCastException if the parameters are a different subtype of
            // ProcessFileParametersBase.
            _processOneDriveFileParameters = (ProcessOneDriveFileParameters)processFileParameters ?? throw new ArgumentNullException(nameof(processFileParameters));
        }

        /// <summary>
        /// Items are validated one after another and the loop stops at the first failure. The
        /// single FilterType applies to every item, so ByUser uses each item's UserPrincipalName
        /// and ByGroup its GroupName.
        /// </summary>
        private async Task<List<OneDriveFileValidationResult>> GetOneDriveFilePathsValidationResults(
            Storage storage, CancellationToken cancellationToken)
        {
            var validationResultsFilePaths = new List<OneDriveFileValidationResult>();
            foreach (var oneDriveFileParameter in _processOneDriveFileParameters.Items)
            {
                // Checked per item, so items earlier in the list have already been validated
                // against the storage when a later empty path stops the run.
                if (string.IsNullOrEmpty(oneDriveFileParameter.FilePath))
                {
                    throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFilePathIsEmpty());
                }

                var oneDriveFilter = new OneDriveFileFilter
                {
                    Filter = _processOneDriveFileParameters.FilterType,
                    FilePath = oneDriveFileParameter.FilePath,
                    UserPrincipalName = oneDriveFileParameter.UserPrincipalName,
                    GroupName = oneDriveFileParameter.GroupName
                };
                validationResultsFilePaths.Add(
                    await ValidateOneDriveFile(storage, oneDriveFilter, cancellationToken).ConfigureAwait(false));
            }

            return validationResultsFilePaths;
        }

        /// <summary>
        /// Each entry in OneDriveIdsCollection deconstructs into a (fileId, driveId) pair. No file
        /// path is set, so GetProcessedFile reports the file id on failure.
        /// </summary>
        private async Task<List<OneDriveFileValidationResult>> GetOneDriveIdsValidationResults(Storage storage,
            CancellationToken cancellationToken)
        {
            var validationResultsIds = new List<OneDriveFileValidationResult>();
            foreach (var parameter in _processOneDriveFileParameters.OneDriveIdsCollection)
            {
                var (fileId, driveId) = parameter;
                var oneDriveFilter = new OneDriveFileFilter
                {
                    Filter = _processOneDriveFileParameters.FilterType,
                    FileId = fileId,
                    DriveId = driveId
                };
                validationResultsIds.Add(
                    await ValidateOneDriveFile(storage, oneDriveFilter, cancellationToken).ConfigureAwait(false));
            }

            return validationResultsIds;
        }

        /// <summary>
        /// Returns only successful results; every failure is raised as ProcessFilePathException
        /// with a response naming the file path or file id.
        /// </summary>
        private async Task<OneDriveFileValidationResult> ValidateOneDriveFile(Storage oneDriveStorage,
            OneDriveFileFilter oneDriveFilter, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new validator is created for each item. The storage must actually be a
            // OneDriveStorage, or the cast throws.
            var oneDriveValidator =
                (IOneDriveValidator)StorageValidatorFactory.CreateOneDriveValidator(
                    (OneDriveStorage)oneDriveStorage);
            OneDriveFileValidationResult validationResult;

            try
            {
                // The filter picks the lookup: by path under a user, by path under a group, or
                // directly by drive id and file id.
                switch (oneDriveFilter.Filter)
                {
                    case OneDriveFilterType.ByUser:
                        validationResult = await oneDriveValidator.TestIfFileExistsByUsers(
                            oneDriveFilter.FilePath, oneDriveFilter.UserPrincipalName, cancellationToken).ConfigureAwait(false);
                        break;
                    case OneDriveFilterType.ByGroup:
                        validationResult = await oneDriveValidator.TestIfFileExistsByGroups(
                            oneDriveFilter.FilePath, oneDriveFilter.GroupName, cancellationToken).ConfigureAwait(false);
                        break;
                    case OneDriveFilterType.ByIds:
                        validationResult = await oneDriveValidator.TestIfFileExistsByIds(oneDriveFilter.DriveId,
                            oneDriveFilter.FileId, cancellationToken).ConfigureAwait(false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(oneDriveFilter.Filter));
                }
            }
            catch (MicrosoftGraphStorageException e)
            {
                // Graph storage errors are logged, then replaced by a generic
                // file-validation-failed response, so the caller never sees the Graph exception.
                ServiceLogger.LogException(LoggerName.Gateway, e);
                throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(
                    GetProcessedFile(oneDriveFilter), "REST_API_MSG_FILE_VALIDATION_FAILED",
                    "File validation failed"));
            }

            // Only Success continues; any other result reuses the validator's own response key and
            // message in the failure.
            if (validationResult.Result == OneDriveFileValidationResult.ResultType.Success) return validationResult;

            #region Build process file validation failure response

            // The label is the file path for path filters and the file id for ByIds, for example
            // the id passed in when validating by ids.
            var processedFile = GetProcessedFile(oneDriveFilter);
            throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(processedFile,
                validationResult.ResponseKey, validationResult.ResponseMessage));

            #endregion
        }

        /// <summary>
        /// Maps the Graph drive item and its owner onto the shared file record. A missing Size
        /// becomes 0, a missing created or modified time becomes DateTimeHelper.MinValueUtc, and
        /// the hash is the trimmed ETag.
        /// </summary>
        protected override async Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult,
            CancellationToken cancellationToken)
        {
            var oneDriveFileValidationResult = (OneDriveFileValidationResult)validationResult;
            var file = await CreateFile(scanId, oneDriveFileValidationResult.File.Name,
                oneDriveFileValidationResult.File.GetFullPath(), oneDriveFileValidationResult.File.Size ?? 0,
                oneDriveFileValidationResult.File.TrimmedETag(), new FileOwner
                {
                    UserId = oneDriveFileValidationResult.Owner.Id, FullName = oneDriveFileValidationResult.Owner.FullName,
                    UserName = oneDriveFileValidationResult.Owner.UserName,
                    EmailAddress = oneDriveFileValidationResult.Owner.EmailAddress
                },
                oneDriveFileValidationResult.File.CreatedDateTime?.DateTime ?? DateTimeHelper.MinValueUtc,
                oneDriveFileValidationResult.File.LastModifiedDateTime?.DateTime ?? DateTimeHelper.MinValueUtc,
                new OneDriveFileSource {DriveId = oneDriveFileValidationResult.DriveId, OwnerType = oneDriveFileValidationResult.Owner.OwnerType },
                cancellationToken).ConfigureAwait(false);
            return file;
        }

        /// <summary>
        /// Only one of the two item collections is read, chosen by FilterType; an unknown filter
        /// throws ArgumentOutOfRangeException, which the base flow does not catch.
        /// </summary>
        protected override async Task<List<StorageValidationResult>> GetValidationResults(
            ProcessFilePrerequisitesData processFilePrerequisitesData, CancellationToken cancellationToken)
        {
            var validationResults = new List<StorageValidationResult>();
            
            switch (_processOneDriveFileParameters.FilterType)
            {
                case OneDriveFilterType.ByUser:
                case OneDriveFilterType.ByGroup:
                {
                    var validationResultsFilePaths =
                        await GetOneDriveFilePathsValidationResults(processFilePrerequisitesData.Storage, cancellationToken).ConfigureAwait(false);
                    validationResults.AddRange(validationResultsFilePaths);
                }
                    break;
                case OneDriveFilterType.ByIds:
                {
                    var validationResultsIds =
                        await GetOneDriveIdsValidationResults(processFilePrerequisitesData.Storage, cancellationToken).ConfigureAwait(false);
                    validationResults.AddRange(validationResultsIds);
                }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_processOneDriveFileParameters.FilterType));
            }

            return validationResults;
        }

        /// <summary>
        /// DbFileId ties the published event to the stored record; the drive item, owner and drive
        /// id come straight from validation.
        /// </summary>
        protected override FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult)
        {
            var oneDriveFileValidationResult = (OneDriveFileValidationResult)validationResult;
            var fileDiscoveryDetails = new OneDriveFileDiscoveryDetails()
            {
                DbFileId = file.Id,
                OneDriveItem = oneDriveFileValidationResult.File,
                Owner = oneDriveFileValidationResult.Owner,
                DriveId = oneDriveFileValidationResult.DriveId
            };
            return fileDiscoveryDetails;
        }

        /// <summary>
        /// Gives the identifier shown in failure responses: the path for ByUser and ByGroup, and
        /// the file id for ByIds.
        /// </summary>
        private static string GetProcessedFile(OneDriveFileFilter oneDriveFilter)
        {
            switch (oneDriveFilter.Filter)
            {
                case OneDriveFilterType.ByUser:
                case OneDriveFilterType.ByGroup:
                    return oneDriveFilter.FilePath;
                case OneDriveFilterType.ByIds:
                    return oneDriveFilter.FileId;
                default:
                    throw new ArgumentOutOfRangeException(nameof(oneDriveFilter.Filter));
            }
        }
    }
}
