/*
 * Resolves the storage first, then its NewFiles scan, and stops with a distinct failure code, key
 * and message when either is missing. For a found scan, it fetches statistics for that one id and
 * converts scan and statistics into a ScanDto. It then wraps that DTO in a RealTimeScanDto
 * together with the storage config flag.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Returns the real-time scan (type NewFiles) of a storage, flagged with whether new-file
/// scanning is enabled in the storage config.
/// </summary>
internal class GetRealTimeProcessingScanQueryHandler : IRequestHandler<GetRealTimeProcessingScanQueryRequest, GetRealTimeProcessingScanQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IReportManager _reportManager;

    public GetRealTimeProcessingScanQueryHandler(IScanProvider scanProvider, IStorageProvider storageProvider, IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetRealTimeProcessingScanQueryResponse> Handle(GetRealTimeProcessingScanQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The storage is loaded first because its config flag is needed later, and its absence is
        // reported apart from a missing scan.
        Storage storage = await _storageProvider.GetById(request.StorageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            return new GetRealTimeProcessingScanQueryResponse
            {
                Result = GetRealTimeProcessingScanQueryResponse.ResultType.FailedStorageNotFound,
                ResponseKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_REAL_TIME_SCAN_STORAGE_NOT_FOUND",
                ResponseMessage = "We were unable to retrieve real time scan for the provided storage id. Storage not found"
            };
        }

        // One scan of type NewFiles is requested for the storage id from the request.
        Scan realTimeProcessingScan =
            await _scanProvider.GetOneByScanTypeAndStorage(request.StorageId, ScanType.NewFiles, cancellationToken).ConfigureAwait(false);

        if (realTimeProcessingScan == null)
        {
            return new GetRealTimeProcessingScanQueryResponse
            {
                Result = GetRealTimeProcessingScanQueryResponse.ResultType.FailedRealTimeScanNotFound,
                ResponseKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_REAL_TIME_SCAN",
                ResponseMessage = "We were unable to retrieve real time scan for the provided storage id. Real time scan not found."
            };
        }

        var scanStatisticsResult = await _reportManager.GetScansStatisticsResults(new[] { realTimeProcessingScan.Id }, cancellationToken)
            .ConfigureAwait(false);
        // First assumes the report manager returns an entry for the single id passed.
        var scanStatistics = scanStatisticsResult.First();

        ScanDto realTimeProcessingScanDto = ScanToScanDtoConverter.Convert(realTimeProcessingScan, scanStatistics);
        // storage.ScanConfig and NewFilesScanConfig are read without null checks, so a storage
        // lacking either would throw here.
        RealTimeScanDto realTimeScanDto = ScanDtoToRealTimeScanDtoConverter.Convert(realTimeProcessingScanDto,
            storage.ScanConfig.NewFilesScanConfig.IsEnabled);

        return new GetRealTimeProcessingScanQueryResponse
        {
            Result = GetRealTimeProcessingScanQueryResponse.ResultType.Success,
            Scan = realTimeScanDto
        };
    }
}
