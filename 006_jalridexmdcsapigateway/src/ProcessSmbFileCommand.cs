/*
 * Supplies the SMB steps for the shared file-processing flow. Each file path in the parameters'
 * Items is checked in turn by an SMB validator built from the storage, and the first empty path or
 * failed check ends the run with a ProcessFilePathException. Each successful result carries the
 * SMB file's name, path, size, hash and dates, which become the stored record and the discovery
 * event payload; the owner is always FileOwner.SmbFileOwner().
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.api.gateway
{
    using File = jalridex.mdcs.models.File;

    /// <summary>
    /// Command class for processing a file. Means you can start scanning a new file (event if it is a new version of an existing one)
    /// </summary>
    internal sealed class ProcessSmbFileCommand : ProcessFileCommand
    {
        /// <summary>
        /// The base parameters cast to the SMB type so that Items can be read.
        /// </summary>
        private readonly ProcessSmbFileParameters _processSmbFileParameters;

        public ProcessSmbFileCommand(IGetLicenseValidationQuery getLicenseValidationQuery,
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
            // The cast throws InvalidCastException for any other parameter subtype.
            _processSmbFileParameters = (ProcessSmbFileParameters)processFileParameters ?? throw new ArgumentNullException(nameof(processFileParameters));
        }

        /// <summary>
        /// Validation is sequential and stops at the first failure, so later paths are never
        /// checked.
        /// </summary>
        private async Task<List<SmbFileValidationResult>> GetSmbFilePathsValidationResults(Storage storage,
            CancellationToken cancellationToken)
        {
            var validationResults = new List<SmbFileValidationResult>();
            foreach (var smbFileParameter in _processSmbFileParameters.Items)
            {
                // An empty path stops the whole request, even when earlier paths were valid.
                if (string.IsNullOrEmpty(smbFileParameter.FilePath))
                {
                    throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFilePathIsEmpty());
                }

                validationResults.Add(
                    await ValidateSmbFilePath(storage, smbFileParameter.FilePath, cancellationToken).ConfigureAwait(false));
            }

            return validationResults;
        }

        /// <summary>
        /// Returns the result only on success; otherwise it throws with the validator's response
        /// key and message and the requested path.
        /// </summary>
        private async Task<SmbFileValidationResult> ValidateSmbFilePath(Storage smbStorage,
            string filePath, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A validator is created for every path, and the storage must be an SmbStorage for the
            // cast to succeed.
            var smbValidator = StorageValidatorFactory.CreateSmbValidator((SmbStorage)smbStorage);
            var validationResult =
                await ((ISmbValidator)smbValidator).TestIfFileExistsByPath(filePath, cancellationToken).ConfigureAwait(false);

            if (validationResult.Result == SmbFileValidationResult.ResultType.Success) return validationResult;

            throw new ProcessFilePathException(ProcessFileDto.GetProcessFileDtoFailedFileNotFound(filePath,
                validationResult.ResponseKey, validationResult.ResponseMessage));
        }

        /// <summary>
        /// Copies the SMB file details into the shared record with a fixed SMB owner and an empty
        /// SmbFileSource.
        /// </summary>
        protected override async Task<File> CreateFileEntry(string scanId, StorageValidationResult validationResult,
            CancellationToken cancellationToken)
        {
            var smbFileValidationResult = (SmbFileValidationResult)validationResult;
            var file = await CreateFile(scanId, smbFileValidationResult.SmbFile.Name,
                smbFileValidationResult.SmbFile.Path, smbFileValidationResult.SmbFile.Size,
                smbFileValidationResult.SmbFile.Hash, FileOwner.SmbFileOwner(), smbFileValidationResult.SmbFile.CreatedDate,
                smbFileValidationResult.SmbFile.LastModifiedDate, new SmbFileSource(), cancellationToken).ConfigureAwait(false);
            return file;
        }

        /// <summary>
        /// Copies the typed results into the base list type without adding or removing any.
        /// </summary>
        protected override async Task<List<StorageValidationResult>> GetValidationResults(ProcessFilePrerequisitesData processFilePrerequisitesData, CancellationToken cancellationToken)
        {
            var validationResultFilePaths =
                await GetSmbFilePathsValidationResults(processFilePrerequisitesData.Storage, cancellationToken).ConfigureAwait(false);
            return new List<StorageValidationResult>(validationResultFilePaths);
        }

        /// <summary>
        /// The payload links the event to the stored record by id and carries the SMB file found
        /// during validation.
        /// </summary>
        protected override FileDiscoveryDetails CreateFileDiscoveryDetails(File file, StorageValidationResult validationResult)
        {
            var smbFileValidationResult = (SmbFileValidationResult)validationResult;
            var smbFileDiscoveryDetails = new SmbFileDiscoveryDetails()
            {
                DbFileId = file.Id,
                File = smbFileValidationResult.SmbFile
            };
            return smbFileDiscoveryDetails;
        }
    }
}
