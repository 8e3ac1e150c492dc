/*
 * Declares one operation that records a single audit event for a batch of removed scans.
 */
using jalridex.mdcs.models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client
{
    public interface IReportLogService
    {
        Task LogRemoveScan(IEnumerable<Scan> scans, ReportLog.ReportLogResult result, User user, CancellationToken cancellationToken = default);
    }
}
