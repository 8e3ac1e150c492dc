/*
 * Builds chart data for one storage over a recent time span. The chart type picks a set of
 * consecutive periods ending at the end of the current UTC day. For each period the handler loads
 * the scans in that window and asks the report manager for summed file counts, and results are
 * keyed by each period's end time. Periods are queried one after another, so the number of periods
 * sets the number of round trips, for example 30 pairs of calls for a month.
 */
using System.Runtime.Serialization;
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetScansChartDataQueryRequest : IRequest<GetScansChartDataQueryResponse>
{
    internal string StorageId { get; init; }
    internal ChartType ChartType { get; init; }
}

internal class GetScansChartDataQueryHandler : IRequestHandler<GetScansChartDataQueryRequest, GetScansChartDataQueryResponse>
{
    private readonly IScanProvider _scanProvider;
    private readonly IReportManager _reportManager;

    /// <summary>
    /// Counts of periods per chart: seven daily points for a week, thirty points for the
    /// month-based charts, twelve monthly points for a year.
    /// </summary>
    private const int WeeklyNumberOfBreakpoints = 7;
    private const int MonthlyNumberOfBreakpoints = 30;
    private const int YearlyNumberOfBreakpoints = 12;

    public GetScansChartDataQueryHandler(
        IScanProvider scanProvider,
        IReportManager reportManager)
    {
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetScansChartDataQueryResponse> Handle(GetScansChartDataQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanChartMap = new Dictionary<DateTime, ScanChartDataItemDto>();
        var periods = GetDateTimesByNowForChart(request.ChartType);

        foreach (var (minDateTime, maxDateTime) in periods)
        {
            var scans = (await _scanProvider
                               .GetScansReport(new ScansReportFilter(request.StorageId, null, null, null, minDateTime, maxDateTime, null, null, null),
                                               cancellationToken)
                               .ConfigureAwait(false))
                       .ToList();

            var scanChartDataItemResult = await _reportManager.GetScanChartDataItemResult(scans.Select(o => o.Id), cancellationToken).ConfigureAwait(false);

            // Each key is a period end, and period ends strictly decrease, so Add never meets a
            // duplicate key.
            scanChartMap.Add(maxDateTime,
                             new ScanChartDataItemDto
                             {
                                 TotalProcessedFilesCounter = scanChartDataItemResult.TotalProcessedFilesCounter,
                                 TotalProcessedFilesQuantity = scanChartDataItemResult.TotalProcessedFilesQuantity,
                                 SuspiciousFilesCounter = scanChartDataItemResult.SuspiciousFilesCounter
                             });
        }

        return new GetScansChartDataQueryResponse
        {
            Result = RestResponse.ResultType.Success,
            ScanChartMap = scanChartMap
        };
    }

    private static IEnumerable<(DateTime, DateTime)> GetDateTimesByNowForChart(ChartType chartType)
    {
        // The day step stretches the thirty points over longer spans: two months gives thirty
        // 2-day periods, three months thirty 3-day periods, and six months thirty 6-day periods.
        // Any other chart type throws before a query runs.
        return chartType switch
        {
            ChartType.LastWeek        => GetPeriods(WeeklyNumberOfBreakpoints, 1),
            ChartType.LastMonth       => GetPeriods(MonthlyNumberOfBreakpoints, 1),
            ChartType.LastTwoMonths   => GetPeriods(MonthlyNumberOfBreakpoints, 2),
            ChartType.LastThreeMonths => GetPeriods(MonthlyNumberOfBreakpoints, 3),
            ChartType.LastSixMonths   => GetPeriods(MonthlyNumberOfBreakpoints, 6),
            ChartType.LastYear        => GetPeriods(YearlyNumberOfBreakpoints, areYearlyPeriods: true),
            _                         => throw new ArgumentOutOfRangeException(nameof(chartType))
        };
    }

    private static IEnumerable<(DateTime, DateTime)> GetPeriods(int numberOfBreakpoints,
                                                                int daysBetweenBreakpoints = 0,
                                                                bool areYearlyPeriods = false)
    {
        // The anchor is the end of the current UTC day at 23:59:59, with the DateTime kind left
        // unspecified.
        var now = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 59, 59);

        var periods = new List<(DateTime, DateTime)>();

        for (var i = 0; i < numberOfBreakpoints; i++)
        {
            // Yearly charts step back one calendar month and ignore the day step. AddMonths clamps
            // to the month's last day, so starting on day 31, later steps stay on the earlier
            // clamped day.
            var previousPeriod = areYearlyPeriods
                                     ? now.AddMonths(-1)
                                     : now.AddDays(-daysBetweenBreakpoints);

            // Each period runs from the previous boundary to the current one, and the next period
            // ends where this one starts, so periods come out newest first and touch at their
            // boundaries. Example for a week: first tonight back to the same time yesterday, then
            // yesterday back to the day before, seven in all.
            periods.Add((previousPeriod, now));
            now = previousPeriod;
        }

        return periods;
    }
}

[DataContract]
public sealed class GetScansChartDataQueryResponse : RestResponse
{
    [DataMember]
    public Dictionary<DateTime, ScanChartDataItemDto> ScanChartMap { get; set; }
}

[DataContract]
public sealed class ScanChartDataItemDto
{
    [DataMember]
    public long TotalProcessedFilesCounter { get; set; }
    [DataMember]
    public long TotalProcessedFilesQuantity { get; set; }
    [DataMember]
    public long SuspiciousFilesCounter { get; set; }
}
