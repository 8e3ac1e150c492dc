/*
 * Looks up one scan by id and returns it as a ScanDto built from the scan and its statistics. A
 * missing scan returns NotFound without calling the report manager. Otherwise statistics are
 * requested for that single id, and the first entry goes to the converter.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal class GetScanByIdQueryHandler : IRequestHandler<GetScanByIdQueryRequest, GetScanByIdQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IReportManager _reportManager;

    public GetScanByIdQueryHandler(IScanProvider scanProvider, IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetScanByIdQueryResponse> Handle(GetScanByIdQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanProvider.GetById(request.ScanId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            return new GetScanByIdQueryResponse { Result = GetScanByIdQueryResponse.ResultType.NotFound };
        }

        var scanStatisticsResult = await _reportManager.GetScansStatisticsResults(new[] { scan.Id }, cancellationToken)
            .ConfigureAwait(false);
        // First throws if the report manager returns an empty sequence.
        var scanStatistics = scanStatisticsResult.First();

        return new GetScanByIdQueryResponse
        {
            Result = GetScanByIdQueryResponse.ResultType.Success,
            Scan = ScanToScanDtoConverter.Convert(scan, scanStatistics)
        };
    }
}
