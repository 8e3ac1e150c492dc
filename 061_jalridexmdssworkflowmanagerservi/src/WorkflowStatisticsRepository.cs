/*
 * Reads and writes workflow statistics rows through the injected database context. GetById returns
 * a tracked entity, and Add saves a new row through change tracking. Delete and Update run
 * statements filtered by id that also receive the tenant provider. Each write reports true only
 * when at least one row is affected.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class WorkflowStatisticsRepository(
    WorkflowManagerDbContext workflowManagerDbContext,
    ITenantProvider tenantProvider) : IWorkflowStatisticsRepository
{
    /// <summary>
    /// No related data is included. A missing id gives null, and when Ids are unique the descending
    /// sort does not change which row is returned.
    /// </summary>
    public async Task<WorkflowStatistics?> GetById(
        string workflowStatisticsId,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.WorkflowStatistics
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(w =>
                    object.Equals(w.Id, workflowStatisticsId),
                cancellationToken);
    }

    public async Task<bool> Add(
        WorkflowStatistics workflowStatistics,
        CancellationToken cancellationToken = default)
    {
        workflowManagerDbContext.WorkflowStatistics.Add(workflowStatistics);
        return await workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(
        string workflowStatisticsId,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.WorkflowStatistics
            .Where(b => b.Id == workflowStatisticsId)
            .ExecuteTenantDeleteAsync(tenantProvider, cancellationToken) > 0;
    }

    /// <summary>
    /// The setter chain is applied to the rows whose Id equals workflowStatisticsId.
    /// </summary>
    public async Task<bool> Update(
        string workflowStatisticsId,
        System.Linq.Expressions.Expression<Func<SetPropertyCalls<WorkflowStatistics>, SetPropertyCalls<WorkflowStatistics>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.WorkflowStatistics
            .Where(u => u.Id == workflowStatisticsId)
            .ExecuteAuditedUpdateAsync(updateDefinition, tenantProvider, cancellationToken) > 0;
    }
}
