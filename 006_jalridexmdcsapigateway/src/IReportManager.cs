/*
 * Computes report data for a set of scan ids. GetScansStatisticsResults yields a sequence of
 * statistics results, while GetScanChartDataItemResult returns one chart data item for the whole
 * set. Both are asynchronous with an optional cancellation token.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal interface IReportManager
    {
        Task<IEnumerable<ScanStatisticsResult>> GetScansStatisticsResults(
            IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        Task<ScanChartDataItemResult> GetScanChartDataItemResult(
            IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
    }
}
