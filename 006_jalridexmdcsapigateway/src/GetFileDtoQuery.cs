/*
 * Builds the detailed file response for one file id by resolving a chain of records. It loads the
 * file, then the scan the file points to, then the storage that scan points to. It finally looks
 * up the latest CDR mapping for the file's path and hash. Each lookup depends on an id read from
 * the previous record, so the order is fixed. A missing file, scan or storage ends the chain early
 * with its own failure result and message key. A missing mapping does not end the chain.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetFileDtoQuery : IGetFileDtoQuery
    {
        #region Private members

        private readonly IFileProvider _fileProvider;
        private readonly ICdrFileMappingsProvider _cdrFileMappingsProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;

        /// <summary>
        /// The id of the file to load, fixed at construction, so each instance answers for exactly
        /// one file.
        /// </summary>
        private readonly string _fileId;

        #endregion

        #region Constructors

        public GetFileDtoQuery(
            IStorageProvider storageProvider,
            IScanProvider scanProvider,
            IFileProvider fileProvider,
            ICdrFileMappingsProvider cdrFileMappingsProvider,
            string fileId)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _cdrFileMappingsProvider = cdrFileMappingsProvider ?? throw new ArgumentNullException(nameof(cdrFileMappingsProvider));
            _fileId = fileId ?? throw new ArgumentNullException(nameof(fileId));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a failure DTO rather than throwing when any record in the chain is missing. Only
        /// a cancelled token raises an exception here.
        /// </summary>
        public async Task<FileDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Models.File file = await _fileProvider.GetById(_fileId, cancellationToken).ConfigureAwait(false);

            if (file == null)
            {
                return ToFileNotFound();
            }

            // The scan is found through file.ScanId, so this step needs a loaded file.
            Models.Scan fileScan = await _scanProvider.GetById(file.ScanId, cancellationToken).ConfigureAwait(false);

            if (fileScan == null)
            {
                return ToFileScanNotFound();
            }

            // The storage is reached through the scan's StorageId and not through the file. A file
            // whose scan was deleted therefore reports FailedScanForFileNotFound, even if its
            // storage still exists.
            Models.Storage storage = await _storageProvider.GetById(fileScan.StorageId, cancellationToken).ConfigureAwait(false);

            if (storage == null)
            {
                return ToFileStorageNotFound();
            }

            // The mapping is matched on path and hash together, so a file whose content changed at
            // the same path resolves to a different mapping. The latest mapping is taken when
            // there are several.
            Models.CdrFileMapping cdrMapping = await _cdrFileMappingsProvider.GetLatestByFilePathAndHash(file.Path, file.Hash, cancellationToken).ConfigureAwait(false);

            // The mapping is not null-checked before conversion, so a file with no CDR mapping
            // still gets a full response, with the null passed on to the converter.
            return FileToFileDtoConverter.Convert(file, storage, fileScan, cdrMapping);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The three failure builders differ only in result type, message key and text. The key
        /// lets a client show its own wording instead of the English message.
        /// </summary>
        private static FileDto ToFileNotFound()
        {
            return new FileDto
            {
                Result = FileDto.ResultType.FailedFileNotFound,
                ResponseKey = "REST_API_MSG_FILE_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve file information. File could not be found"
            };
        }

        private static FileDto ToFileScanNotFound()
        {
            return new FileDto
            {
                Result = FileDto.ResultType.FailedScanForFileNotFound,
                ResponseKey = "REST_API_MSG_FILE_SCAN_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve file information. The scan in which the file was processed could not be found"
            };
        }

        private static FileDto ToFileStorageNotFound()
        {
            return new FileDto
            {
                Result = FileDto.ResultType.FailedStorageForFileNotFound,
                ResponseKey = "REST_API_MSG_FILE_STORAGE_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve file information. The storage in which the file is stored could not be found"
            };
        }

        #endregion
    }
}
