/*
 * Builds chart data for one storage, for every value of the ChartType enum. For each chart type it
 * splits the time before now into consecutive periods, asks the report manager for totals across
 * all of the storage's scans within each period, and stores the result keyed by the period's end
 * time. Byte totals become readable size strings. The outer map is keyed by the chart type's
 * integer value. An unknown storage yields an empty map rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ChartDataHelper : IChartDataHelper
    {
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;
        private readonly IReportManager _reportManager;
        /// <summary>
        /// Counts of periods per chart; monthly charts always use 30 periods, scaled by days per
        /// period rather than calendar months.
        /// </summary>
        private const int WeeklyNumberOfBreakpoints = 7;
        private const int MonthlyNumberOfBreakpoints = 30;
        private const int YearlyNumberOfBreakpoints = 12;

        /// <summary>
        /// Unit labels indexed by the power of 1024 computed in CalculateSize.
        /// </summary>
        private readonly string[] _sizes = {"Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"};

        public ChartDataHelper(IStorageProvider storageProvider, IScanProvider scanProvider,
            IReportManager reportManager)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
        }

        public async Task<Dictionary<int, Dictionary<DateTime, ScanChartDataItemDto>>>
            GetChartData(string storageId,
                CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var chartTypeMap = new Dictionary<int, Dictionary<DateTime, ScanChartDataItemDto>>();

            var storage = await _storageProvider.GetById(storageId, cancellationToken).ConfigureAwait(false);
            if (storage == null) return chartTypeMap;

            // Every enum value is charted, so a new ChartType value without a case in
            // GetDateTimesByNowForChart throws ArgumentOutOfRangeException here.
            foreach (var chartType in (ChartType[])Enum.GetValues(typeof(ChartType)))
            {
                var scanChartMap = new Dictionary<DateTime, ScanChartDataItemDto>();
                var keys = GetDateTimesByNowForChart(chartType);
                foreach (var dates in keys)
                {
                    var (minDateTime, maxDateTime) = dates;
                    var scans = await _scanProvider.GetScansByStorageId(storageId, cancellationToken).ConfigureAwait(false);
                    var scanIds = scans.Select(o => o.Id).ToList();
                    var scanChartInformation = await _reportManager
                        .GetScanChartDataItemResult(scanIds, minDateTime, maxDateTime, cancellationToken).ConfigureAwait(false);

                    // Dictionary.Add throws on a duplicate key; the period end times produced
                    // below all differ, so each key is unique within one chart type.
                    scanChartMap.Add(maxDateTime, new ScanChartDataItemDto
                    {
                        TotalProcessedFilesCounter = scanChartInformation.TotalProcessedFilesCounter,
                        TotalProcessedFilesQuantity = CalculateSize(scanChartInformation.TotalProcessedFilesQuantity),
                        SuspiciousFilesCounter = scanChartInformation.SuspiciousFilesCounter,
                        SuspiciousFilesQuantity = CalculateSize(scanChartInformation.SuspiciousFilesQuantity)
                    });
                }

                chartTypeMap.Add((int)chartType, scanChartMap);
            }

            return chartTypeMap;
        }

        private static IEnumerable<(DateTime StartTime, DateTime EndDateTime)> GetDateTimesByNowForChart(ChartType chartType)
        {
            // DateTime objects in UTC are using full resolution ticks
            // Reports data uses '000' instead for milliseconds meaning we only need to use that for comparison
            return chartType switch
            {
                ChartType.LastWeek => GetPeriods(WeeklyNumberOfBreakpoints, 1),
                ChartType.LastMonth => GetPeriods(MonthlyNumberOfBreakpoints, 1),
                ChartType.LastTwoMonths => GetPeriods(MonthlyNumberOfBreakpoints, 2),
                ChartType.LastThreeMonths => GetPeriods(MonthlyNumberOfBreakpoints, 3),
                ChartType.LastSixMonths => GetPeriods(MonthlyNumberOfBreakpoints, 6),
                ChartType.LastYear => GetYearlyPeriods(),
                _ => throw new ArgumentOutOfRangeException(nameof(chartType))
            };
        }

        /// <summary>
        /// Walks backwards from today at 23:59:59 and returns the most recent period first. With 7
        /// breakpoints and 1 day, the first period is today 00:00:00 to 23:59:59, and the next is
        /// yesterday 00:00:00 to 23:59:59. With 30 breakpoints and 2 days, each period covers two
        /// days, 60 days in all. The AddSeconds(1) keeps neighbouring periods from sharing their
        /// boundary second.
        /// </summary>
        private static IEnumerable<(DateTime startTime, DateTime endTime)> GetPeriods(int numberOfBreakpoints, int daysBetweenBreakpoints)
        {
            var lastDateTimeOfDay = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 23, 59, 59);
            var keys = new List<(DateTime, DateTime)>();
            for (var i = 0; i < numberOfBreakpoints; i++)
            {
                var startTime = lastDateTimeOfDay.AddDays(-daysBetweenBreakpoints);
                keys.Add((startTime.AddSeconds(1), lastDateTimeOfDay));
                lastDateTimeOfDay = startTime;
            }

            return keys;
        }

        /// <summary>
        /// Returns 12 calendar months, newest first, starting with the current month. Each runs
        /// from the 1st at 00:00:00 to the month's last day at 23:59:59, so month lengths and leap
        /// years come from DaysInMonth.
        /// </summary>
        private static IEnumerable<(DateTime startTime, DateTime endTime)> GetYearlyPeriods()
        {
            var lastDateTimeOfDay = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.DaysInMonth(DateTime.UtcNow.Year, DateTime.UtcNow.Month), 23, 59, 59);
            var keys = new List<(DateTime, DateTime)>();
            for (var i = 0; i < YearlyNumberOfBreakpoints; i++)
            {
                var startTime = new DateTime(lastDateTimeOfDay.Year, lastDateTimeOfDay.Month, 1, 0, 0, 0);
                keys.Add((startTime, lastDateTimeOfDay));
                // Stepping back from the 1st of the month handles the year change, for example
                // from January to December of the previous year.
                startTime = startTime.AddMonths(-1);
                lastDateTimeOfDay = new DateTime(startTime.Year, startTime.Month, DateTime.DaysInMonth(startTime.Year, startTime.Month),
                    23, 59, 59);
            }

            return keys;
        }

        /// <summary>
        /// The unit index is floor(log base 1024 of bytes). For 1536 bytes that is floor(1.058) =
        /// 1, which gives 1536/1024 = 1.5, so the result is "1.5 KB". Zero returns early because
        /// Math.Log(0) is negative infinity. The number is rounded to two decimals and formatted
        /// with the current culture.
        /// </summary>
        private string CalculateSize(long bytes)
        {
            if (bytes == 0) return "0 Bytes";
            var i = (int)Math.Floor(Math.Log(bytes) / Math.Log(1024));
            return Math.Round(bytes / Math.Pow(1024, i), 2) + " " + _sizes[i];
        }
    }
}
