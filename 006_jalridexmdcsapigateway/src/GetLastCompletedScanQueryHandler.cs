/*
 * Returns the last completed scan of a storage as a ScanDto that includes statistics from the
 * report manager. When the provider finds no scan, the response is still Success with Scan left
 * null. Callers therefore detect "no completed scan" from the missing Scan, not from Result.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal class GetLastCompletedScanQueryHandler : IRequestHandler<GetLastCompletedScanQueryRequest, GetLastCompletedScanQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IReportManager _reportManager;

    public GetLastCompletedScanQueryHandler(IScanProvider scanProvider, IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetLastCompletedScanQueryResponse> Handle(GetLastCompletedScanQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanProvider.GetLastCompletedScanByStorageAndScanType(request.StorageId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            // The report manager is not called when there is no scan.
            return new GetLastCompletedScanQueryResponse { Result = GetLastCompletedScanQueryResponse.ResultType.Success };
        }

        // One id goes in and one statistics entry is expected back; First throws if the report
        // manager returns none.
        var scanStatisticsResult = await _reportManager.GetScansStatisticsResults(new[] { scan.Id }, cancellationToken)
            .ConfigureAwait(false);
        var scanStatistics = scanStatisticsResult.First();

        return new GetLastCompletedScanQueryResponse
        {
            Result = GetLastCompletedScanQueryResponse.ResultType.Success,
            Scan = ScanToScanDtoConverter.Convert(scan, scanStatistics)
        };
    }
}
