/*
 * Defines a chart data source for one storage id, returning entries keyed first by an int, then by
 * DateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IChartDataHelper
    {
        Task<Dictionary<int, Dictionary<DateTime, ScanChartDataItemDto>>> GetChartData(string storageId, CancellationToken cancellationToken = default);
    }
}
