/*
 * Data-access contract for ScheduledScan records: fetch by id, query by LINQ predicate or event
 * filter, add one schedule, delete several, and update by id through SetPropertyCalls.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.workflowmanager.service;

internal interface IScheduledScanRepository
{
    Task<ScheduledScan> GetById(string scheduleScanId, CancellationToken cancellationToken = default);
    
    Task<IEnumerable<ScheduledScan>> GetAllByFilter(Expression<Func<ScheduledScan, bool>> filterDefinition, CancellationToken cancellationToken = default);

    Task<IEnumerable<ScheduledScan>> GetByEventFilter(GetScheduledScanEventFilter getScheduledScanEventFilter, CancellationToken cancellationToken = default);

    Task<bool> AddScanSchedule(ScheduledScan scheduleScan, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a batch of ids and returns one bool for the whole set, so the result alone does not
    /// show which ids failed.
    /// </summary>
    Task<bool> DeleteScanSchedules(IEnumerable<string> scheduleScanIds, CancellationToken cancellationToken = default);

    Task<bool> Update(string scheduleScanId, Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> updateDefinition, CancellationToken cancellationToken = default);
}
