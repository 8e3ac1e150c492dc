/*
 * Describes the real-time protection of one storage, meaning its scan of type NewFiles. It loads
 * the storage to read whether new-file scanning is enabled, then finds that storage's NewFiles
 * scan. It fetches the scan's statistics and passes both through two converters, first to a
 * ScanDto and then to a RealTimeScanDto. A missing storage or missing real-time scan returns a
 * failure result with its own message key instead of throwing.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;
    internal sealed class GetRealTimeProtectionDtoQuery : IGetRealTimeProtectionDtoQuery
    {
        #region Private members

        private readonly string _storageId;
        private readonly IScanProvider _scanProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IReportManager _reportManager;

        #endregion

        #region Constructors

        public GetRealTimeProtectionDtoQuery(string storageId, IScanProvider scanProvider, IStorageProvider storageProvider, IReportManager reportManager)
        {
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// No cancellation check is made up front; the token is only passed to the provider calls.
        /// </summary>
        public async Task<RealTimeScanDto> Execute(CancellationToken cancellationToken = default)
        {
            Models.Storage storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);
            if (storage == null)
            {
                return new RealTimeScanDto
                {
                    ResponseKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_REAL_TIME_SCAN_STORAGE_NOT_FOUND",
                    ResponseMessage = "We were unable to retrieve real time scan for the provided storage id. Storage not found",
                    Result = RealTimeScanDto.ResultType.FailedStorageNotFound
                };
            }

            // The enabled flag is taken from the storage before the scan lookup. A storage can
            // have a NewFiles scan record while real-time scanning is switched off.
            bool isRealTimeEnabled = storage.ScanConfig.NewFilesScanConfig.IsEnabled;

            // Check if the provided storage has automatic scans so we can use that to retrieve some basic information
            Models.Scan realTimeProtection = await _scanProvider.GetOneByScanTypeAndStorage(_storageId, Models.ScanType.NewFiles, cancellationToken).ConfigureAwait(false);
            if (realTimeProtection == null)
            {
                return new RealTimeScanDto
                {
                    ResponseKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_REAL_TIME_SCAN",
                    ResponseMessage = "We were unable to retrieve real time scan for the provided storage id. Real time scan not found.",
                    Result = RealTimeScanDto.ResultType.FailedRealTimeScanNotFound
                };
            }

            // Statistics are requested for the single scan id, and First throws if the report
            // manager returns no entry for it.
            ScanStatisticsResult scanResource = (await _reportManager.GetScansStatisticsResults(new[] { realTimeProtection.Id }, cancellationToken).ConfigureAwait(false)).First();

            ScanDto realTimeProtectionScan = ScanToScanDtoConverter.Convert(realTimeProtection, scanResource);

            RealTimeScanDto realTimeScanDto = ScanDtoToRealTimeScanDtoConverter.Convert(realTimeProtectionScan, isRealTimeEnabled);
            // Result is assigned after conversion, so Success is reported whatever the converters
            // left in that field.
            realTimeScanDto.Result = RealTimeScanDto.ResultType.Success;

            return realTimeScanDto;
        }

        #endregion
    }
}
