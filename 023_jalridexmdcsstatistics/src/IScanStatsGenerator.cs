/*
 * Contract for asynchronously building a cancellable ScanStats summary from a given Scan.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.statistics;

public interface IScanStatsGenerator
{
    Task<ScanStats> GenerateScanStats(Scan scan, CancellationToken cancellationToken = default);
}
