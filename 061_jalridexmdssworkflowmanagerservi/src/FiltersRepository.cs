/*
 * Reads, inserts, deletes and updates filter records through the workflow manager database
 * context. Inserts go through the change tracker and SaveChangesAsync. Deletes and updates narrow
 * the query to one Id, pass it with the tenant provider to tenant-aware extension methods, and
 * report success when the affected count is above zero.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class FiltersRepository(
    WorkflowManagerDbContext workflowManagerDbContext,
    ITenantProvider tenantProvider)
    : IFiltersRepository
{
    /// <summary>
    /// Returns the first row whose Id equals filterId, or null when none matches.
    /// </summary>
    public async Task<Filters?> GetById(string filterId, CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Filters
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(w => Equals(w.Id, filterId), cancellationToken: cancellationToken);
    }

    public async Task<bool> Add(Filters filter, CancellationToken cancellationToken = default)
    {
        workflowManagerDbContext.Filters.Add(filter);
        // True when SaveChangesAsync reports at least one written entry.
        return await workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(string filterId, CancellationToken cancellationToken = default)
    {
        var result = await workflowManagerDbContext.Filters
            .Where(b => b.Id == filterId)
            .ExecuteTenantDeleteAsync(tenantProvider, cancellationToken);

        return result > 0;
    }

    /// <summary>
    /// A null updateDefinition is still passed on because of the null-forgiving operator, so the
    /// outcome rests on the extension method.
    /// </summary>
    public async Task<bool> Update(
        string filterId,
        Expression<Func<SetPropertyCalls<Filters>, SetPropertyCalls<Filters>>>? updateDefinition,
        CancellationToken cancellationToken = default)
    {
        var result = await workflowManagerDbContext.Filters
            .Where(u => u.Id == filterId)
            .ExecuteAuditedUpdateAsync(updateDefinition!, tenantProvider, cancellationToken);

        return result > 0;
    }
}
