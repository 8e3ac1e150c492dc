/*
 * Serves per-file scanning over HTTP: fetching one file's results, paging through the files of a
 * scan, and queuing files from a storage for processing. Reads go through IQueryFactory: it builds
 * a query object per call, which is then executed with the request's cancellation token. Each
 * process endpoint passes its storage-specific body and a StorageProtocolType to
 * IProcessFileCommandFactory, executes the resulting command, and hands the ProcessFileDto to
 * ProcessFileResult for the HTTP status. The legacy process route converts its older body into the
 * Amazon S3 shape and uses the same AwsSdk path. The two injected factories are the only state,
 * and they are set once in the constructor.
 */
namespace jalridex.mdcs.api.gateway
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using jalridex.mdcs.models;
    using Swashbuckle.AspNetCore.Annotations;

    /// <summary>
    /// The class-level read-only policy covers every action, including the process endpoints. Only
    /// the legacy route adds an administrative policy, and both must then pass.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Policy = "HasReadOnlyPrivileges")]
    [SwaggerTag("These APIs allow your application to process (scan) individual file(s) from one of your storage units. The suggested application logic is as follows:\n" +
                "  1. Indicate one or more files that you wish to process by calling one of the /api/file/process/<storage> endpoints.\n" +
                "  2. You will get back a file ID for further querying.\n" +
                "  3. Because this operation can take a long time, poll for results by calling /api/file/<id> where the <id> is the ID received at step 2.\n" +
                "  4. When the progress information in the result has reached 100, the file was successfully processed. You can inspect the response for detailed analysis information such as multi-scanning results.\n")]
    public sealed class FileController : ControllerBase
    {
        #region Fields

        /// <summary>
        /// Builds the file lookup and enumeration queries; the results carry a Result value that
        /// the actions switch on.
        /// </summary>
        private readonly IQueryFactory _queryFactory;

        /// <summary>
        /// Builds one command per process call, keyed by the parameter object and the protocol
        /// type.
        /// </summary>
        private readonly IProcessFileCommandFactory _processFileCommandFactory;

        #endregion

        #region Constructors and Destructors

        public FileController(IQueryFactory queryFactory,
                              IProcessFileCommandFactory processFileCommandFactory)
        {
            // Both dependencies are checked here, so a misconfigured container fails when the
            // controller is created rather than on first use.
            _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
            _processFileCommandFactory = processFileCommandFactory ?? throw new ArgumentNullException(nameof(processFileCommandFactory));
        }

        #endregion

        [HttpGet("{fileId}")]
        [SwaggerOperation("Fetch processing results for a file",
                          "File processing is done asynchronously and each analysis request is tracked by a file ID.   " +
                            "Because processing a file is a potentially time-consuming operation, scheduling a file for processing and retrieving the results needs to be done using two separate API calls.  \n" +
                            "\n" +
                            "This request needs to be made multiple times until the analysis is complete. Analysis completion can be tracked using the processingState and the progress values from the response..\n")]
        public async Task<ActionResult<FileDto>> GetFile(string fileId, CancellationToken cancellationToken = default)
        {
            // Throws OperationCanceledException before the query is built if the caller has
            // already gone.
            cancellationToken.ThrowIfCancellationRequested();

            // A fresh query is built for this fileId and executed at once. Callers poll this
            // endpoint, so each call runs the query again.
            var fileDtoQueryResult = await _queryFactory.GetFileDtoQuery(fileId).Execute(cancellationToken).ConfigureAwait(false);

            // Only a missing file gives 404. A file whose scan or storage cannot be found gives
            // 400, so a client can tell a bad id from a broken reference. Unmapped values throw.
            return fileDtoQueryResult.Result switch
            {
                FileBaseDto.ResultType.Success => Ok(fileDtoQueryResult),
                FileBaseDto.ResultType.FailedFileNotFound => NotFound(fileDtoQueryResult),
                FileBaseDto.ResultType.FailedScanForFileNotFound => BadRequest(fileDtoQueryResult),
                FileBaseDto.ResultType.FailedStorageForFileNotFound => BadRequest(fileDtoQueryResult),
                _ => throw new ArgumentOutOfRangeException(nameof(fileDtoQueryResult.Result))
            };
        }

        /// <summary>
        /// All three route segments bind as strings, for example GET api/File/abc/0/50 gives scanId
        /// "abc", startIndex "0" and count "50". Sorting order, search and result filter come from
        /// the sorting_order, search and result query keys.
        /// </summary>
        [HttpGet("{scanId}/{startIndex}/{count}")]
        [SwaggerOperation("Enumerate scanned files")]
        public async Task<ActionResult<EnumerateFilesDto>> EnumerateFiles(
            string scanId,
            string startIndex,
            string count,
            [FromQuery(Name = "sorting_order")] string sortingOrder,
            [FromQuery(Name = "search")] string search,
            [FromQuery(Name = "result")] string result,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // All validation and conversion of the raw strings happens in the parser, which
            // reports failure through its Result instead of throwing.
            var parameters = EnumerateFilesParametersParser.Parse(scanId, startIndex, count, sortingOrder, search, result);

            // On any non-Success parse result, the parse result itself is returned as the 400 body
            // and no query is built.
            if (parameters.Result != EnumerateFilesParameters.ResultType.Success)
            {
                return BadRequest(parameters);
            }

            var enumerateFilesDtoQueryResult = await _queryFactory.EnumerateFilesDtoQuery(parameters).Execute(cancellationToken).ConfigureAwait(false);

            // Unlike GetFile, a missing scan or storage here gives 400, not 404. Unmapped values
            // throw.
            return enumerateFilesDtoQueryResult.Result switch
            {
                EnumerateFilesDto.ResultType.Success => Ok(enumerateFilesDtoQueryResult),
                EnumerateFilesDto.ResultType.ScanNotFound => BadRequest(enumerateFilesDtoQueryResult),
                EnumerateFilesDto.ResultType.StorageNotFound => BadRequest(enumerateFilesDtoQueryResult),
                _ => throw new ArgumentOutOfRangeException(nameof(enumerateFilesDtoQueryResult.Result))
            };
        }

        /// <summary>
        /// IgnoreApi keeps this route out of the generated API description, while it still accepts
        /// requests at POST api/File/process.
        /// </summary>
        [HttpPost("process")]
        [Authorize(Policy = "HasAdministrativePrivileges")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileAmazonS3Legacy([FromBody] ProcessFileParametersLegacy processFileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The older body carries a storage name and a list of plain paths; each path becomes
            // an AmazonS3FileParameters. Select is deferred, so the items are created only when
            // Items is enumerated, but a null FilePaths throws here.
            var processAmazonS3FileParameters = new ProcessAmazonS3FileParameters
            {
                StorageName = processFileParameters.StorageName,
                Items = processFileParameters.FilePaths.Select(p => new AmazonS3FileParameters { FilePath = p })
            };
            // Uses AwsSdk, the same protocol as ProcessFileAmazonS3, so the legacy and current
            // routes reach the same command path.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processAmazonS3FileParameters, StorageProtocolType.AwsSdk).Execute(cancellationToken).ConfigureAwait(false);
            return ProcessFileResult(processFileResponse);
        }

        [HttpPost("process/amazonS3")]
        [SwaggerOperation("Process one or more files from Amazon S3 / S3 Compatible storage units",
                          "Download individual files from a storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files " +
                          "to an Amazon S3 storage and sends them to MetaDefender for Secure Storage via AWS Lambda.")]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileAmazonS3([FromBody] ProcessAmazonS3FileParameters processAmazonS3FileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The body is passed through unchanged, and the protocol type tells the factory which
            // storage client to use.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processAmazonS3FileParameters, StorageProtocolType.AwsSdk).Execute(cancellationToken).ConfigureAwait(false);
            return ProcessFileResult(processFileResponse);
        }

        [HttpPost("process/oneDrive")]
        [SwaggerOperation("Process one or more files from OneDrive",
                          "Download individual files from a storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to OneDrive and sends them to MetaDefender for Secure Storage.")]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileOneDrive([FromBody] ProcessOneDriveFileParameters processOneDriveFileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // OneDrive files are processed under the Graph SDK protocol type, not a
            // OneDrive-specific one.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processOneDriveFileParameters, StorageProtocolType.GraphSdk).Execute(cancellationToken).ConfigureAwait(false);

            return ProcessFileResult(processFileResponse);
        }

        [HttpPost("process/box")]
        [SwaggerOperation("Process one or more files from Box",
                          "Download individual files from a storage for processing with MetaDefender technologies. For example, a third-party application detects newly uploaded files to Box and sends them to MetaDefender for Secure Storage.  \n" +
                          "\n" +
                          "**Note**: A newly added or modified file is not immediately available for processing. It may take up to 10 minutes for it to be fully indexed and ready to be searched.  \n" +
                          "\n" +
                          "Finding and processing the specified file depends on the Box storage configuration. The variants are the following:\n" +
                          "- If no user or group is configured on Box storage the processing is done by both group or user. If both are added the default processing will be by group\n" +
                          "- If user is configured on Box storage, processing cannot be configured with user or group on process a file, it will automatically search on the user configured\n" +
                          "- If group is configured on Box storage, processing cannot be configured with user or group on process a file, it will automatically search on the group configured\n" +
                          "")]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileBox([FromBody] ProcessBoxFileParameters processBoxFileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Box bodies go under BoxSdk. The user-or-group rules in the operation description are
            // not applied here.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processBoxFileParameters, StorageProtocolType.BoxSdk).Execute(cancellationToken).ConfigureAwait(false);

            return ProcessFileResult(processFileResponse);
        }

        [HttpPost("process/smb")]
        [SwaggerOperation("Process one or more files from Dell EMC Isilon / Azure Files / SMB compatible storage units",
                          "Download individual files from storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to Dell Isilon storage and sends them to MetaDefender for Secure Storage.")]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileSmb([FromBody] ProcessSmbFileParameters processSmbFileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // SMB-compatible storages, such as those named in the description, all share the Smb
            // protocol type.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processSmbFileParameters, StorageProtocolType.Smb).Execute(cancellationToken).ConfigureAwait(false);

            return ProcessFileResult(processFileResponse);
        }

        [HttpPost("process/azureblob")]
        [SwaggerOperation("Process one or more files from Azure Blob storage units",
                          "Download individual files from storage for processing with MetaDefender Core technologies. For example, a third-party application detects newly uploaded files to Azure Blob storage and sends them to MetaDefender for Secure Storage.\n" +
                          "\n" +
                          "**Note**: The archived blobs could not be processed.\n")]
        public async Task<ActionResult<ProcessFileDto>> ProcessFileAzureBlob([FromBody] ProcessAzureBlobFileParameters processAzureBlobFileParameters, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Azure Blob bodies go under AzureBlobSdk.
            var processFileResponse = await _processFileCommandFactory.ProcessFileCommand(processAzureBlobFileParameters, StorageProtocolType.AzureBlobSdk).Execute(cancellationToken).ConfigureAwait(false);

            return ProcessFileResult(processFileResponse);
        }

        /// <summary>
        /// Shared by every process endpoint. A missing file or a missing storage gives 404, while a
        /// license problem, an invalid storage type or an empty file path gives 400. Any other
        /// Result throws ArgumentOutOfRangeException instead of producing a response.
        /// </summary>
        private ActionResult<ProcessFileDto> ProcessFileResult(ProcessFileDto processFileDto)
        {
            return processFileDto.Result switch
            {
                ProcessFileDto.ResultType.Success => Ok(processFileDto),
                ProcessFileDto.ResultType.FailedFileNotFound => NotFound(processFileDto),
                ProcessFileDto.ResultType.FailedStorageNotFound => NotFound(processFileDto),
                ProcessFileDto.ResultType.FailedLicenseIssue => BadRequest(processFileDto),
                ProcessFileDto.ResultType.FailedInvalidStorageType => BadRequest(processFileDto),
                ProcessFileDto.ResultType.FailedFilePathIsEmpty => BadRequest(processFileDto),
                _ => throw new ArgumentOutOfRangeException(nameof(processFileDto.Result))
            };
        }
    }
}
