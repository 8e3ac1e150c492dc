/*
 * Returns one scan by id as a ScanDto that also carries a sequence chosen by the request's filter.
 * After the NotFound check, it loads statistics for that single id and asks the scan provider for
 * the loaded scan's sequence. Scan, statistics and sequence then go to the three-argument
 * converter.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal class GetScanByIdWithSequenceQueryHandler : IRequestHandler<GetScanByIdWithSequenceQueryRequest, GetScanByIdWithSequenceQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IReportManager _reportManager;

    public GetScanByIdWithSequenceQueryHandler(IScanProvider scanProvider, IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetScanByIdWithSequenceQueryResponse> Handle(GetScanByIdWithSequenceQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanProvider.GetById(request.ScanId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            return new GetScanByIdWithSequenceQueryResponse { Result = GetScanByIdWithSequenceQueryResponse.ResultType.NotFound };
        }

        var scanStatisticsResult = await _reportManager.GetScansStatisticsResults(new[] { scan.Id }, cancellationToken)
            .ConfigureAwait(false);
        // First throws if no statistics entry comes back for the id.
        var scanStatistics = scanStatisticsResult.First();
        // The loaded Scan object, not only its id, is passed together with the filter as received,
        // without a null check on the filter.
        var sequence = await _scanProvider.GetScanSequence(scan, request.ScanSequenceFilter, cancellationToken).ConfigureAwait(false);

        return new GetScanByIdWithSequenceQueryResponse
        {
            Result = GetScanByIdWithSequenceQueryResponse.ResultType.Success,
            Scan = ScanToScanDtoConverter.Convert(scan, scanStatistics, sequence)
        };
    }
}
