using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalridex.mdcs.logging.client
{
    /// <summary>
    /// Report Log Service (Log events related to scan reports)
    /// </summary>
    public sealed class ReportLogService : LogService, IReportLogService
    {
        /// <summary>
        /// Removing many scans produces one entry, not one per scan.
        /// </summary>
        public ReportLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
            : base(eventBusFactory, eventBusTenantProvider)
        {
        }

        /// <summary>
        /// Log remove scan event
        /// </summary>
        /// <param name="scans"></param>
        /// <param name="result"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task LogRemoveScan(IEnumerable<Scan> scans, ReportLog.ReportLogResult result, User user, CancellationToken cancellationToken = default)
        {
            // All scans go into a single CreateLog call; an empty sequence is passed on as it is.
            await PublishAddLogEvent(ReportLog.CreateLog(scans, user, result), cancellationToken).ConfigureAwait(false);
        }
    }
}
