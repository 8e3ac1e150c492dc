/*
 * Returns the most recent completed scan of one storage, enriched with that scan's statistics. It
 * first asks the scan provider for the last completed scan. It then requests statistics for just
 * that scan id and merges both through the scan converter. When the storage has no completed scan,
 * it returns null instead of a DTO.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetLastCompletedScanQuery : IGetLastCompletedScanQuery
    {
        #region Private members

        private readonly string _storageId;
        private readonly IScanProvider _scanProvider;
        private readonly IReportManager _reportManager;

        #endregion

        #region Constructors

        internal GetLastCompletedScanQuery(string storageId, IScanProvider scanProvider, IReportManager reportManager)
        {
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
        }

        #endregion

        #region Public methods

        public async Task<ScanDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            Models.Scan lastCompletedScan = await _scanProvider.GetLastCompletedScanByStorageAndScanType(_storageId, cancellationToken).ConfigureAwait(false);

            if (lastCompletedScan == null)
            {
                // A null result, rather than a failure DTO, tells the caller that the storage has
                // no completed scan yet.
                return null;
            }

            // Statistics are requested for a one-element id array, and First takes the single
            // entry. If the report manager returns no entry for the scan, this line throws.
            ScanStatisticsResult scanResources = (await _reportManager.GetScansStatisticsResults(new[] { lastCompletedScan.Id }, cancellationToken).ConfigureAwait(false)).First();

            return ScanToScanDtoConverter.Convert(lastCompletedScan, scanResources);
        }

        #endregion
    }
}
