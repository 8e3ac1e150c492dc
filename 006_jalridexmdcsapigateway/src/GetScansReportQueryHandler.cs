/*
 * Returns a scans report for a filter. Scans are loaded, a total count is worked out, per-scan
 * statistics are fetched from the report manager, and each scan is paired with its statistics and
 * converted to a DTO in the order the scans were loaded.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetScansReportQueryRequest : IRequest<GetScansReportQueryResponse>
{
    internal ScansReportFilter ScansReportFilter { get; init; }
}

internal class GetScansReportQueryHandler : IRequestHandler<GetScansReportQueryRequest, GetScansReportQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IReportManager _reportManager;

    public GetScansReportQueryHandler(
        IScanProvider scanProvider,
        IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetScansReportQueryResponse> Handle(GetScansReportQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scans = (await _scanProvider.GetScansReport(request.ScansReportFilter, cancellationToken).ConfigureAwait(false)).ToList();
        // A paginated filter returns only one page, so the total needs its own count query;
        // otherwise the loaded list is the whole result and its size is the total.
        var scansTotalCount = request.ScansReportFilter.IsReportPaginated()
                                  ? await _scanProvider.CountScansReport(request.ScansReportFilter, cancellationToken).ConfigureAwait(false)
                                  : scans.Count;

        var scansStats = (await _reportManager.GetScansStatisticsResults(scans.Select(o => o.Id), cancellationToken).ConfigureAwait(false))
           .ToList();

        // With ReportManager, every requested id gets a statistics entry, zero-filled if uncached,
        // so First finds a match for each scan.
        var entries = scans.Select(scan => new
                                   {
                                        scan,
                                        scanStats = scansStats.First(o => o.Id == scan.Id)
                                   })
                           .Select(c => ScanToScanDtoConverter.Convert(c.scan, c.scanStats))
                           .ToList();

        return new GetScansReportQueryResponse
        {
            Result = RestResponse.ResultType.Success,
            Entries = entries,
            TotalCount = scansTotalCount
        };
    }
}
