/*
 * Reads and writes remediation rows through WorkflowManagerDbContext. Reads return a list or a
 * single entity, and Add saves through the change tracker. Delete and Update run set-based
 * commands on the rows matched by Id and pass the tenant provider to the helper that executes
 * them. Each write reports true when at least one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class RemediationsRepository : IRemediationsRepository
{
    private readonly WorkflowManagerDbContext _workflowManagerDbContext;
    private readonly ITenantProvider _tenantProvider;

    public RemediationsRepository(
        WorkflowManagerDbContext workflowManagerDbContext,
        ITenantProvider tenantProvider)
    {
        _workflowManagerDbContext = workflowManagerDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<Remediation>> GetAll(CancellationToken cancellationToken = default)
    {
        // Reads every row without tracking, with the highest Id first.
        return await _workflowManagerDbContext.Remediations
        .AsNoTracking()
        .OrderByDescending(o => o.Id)
        .ToListAsync(cancellationToken);
    }

    public async Task<Remediation?> GetById(string filterId, CancellationToken cancellationToken = default)
    {
        // The result is tracked by the context, unlike in GetAll, and is null when no row has that
        // Id.
        return await _workflowManagerDbContext.Remediations
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(w => Equals(w.Id, filterId), cancellationToken);
    }

    public async Task<bool> Add(Remediation filter, CancellationToken cancellationToken = default)
    {
        _workflowManagerDbContext.Remediations.Add(filter);
        // SaveChangesAsync returns the number of entries written, so false means nothing was
        // saved.
        return await _workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(string filterId, CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.Remediations
        .Where(b => b.Id == filterId)
        .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }

     /// <summary>
     /// updateDefinition lists the SetProperty calls to apply. The method returns false when no row
     /// with filterId was changed.
     /// </summary>
     public async Task<bool> Update(string filterId,
    Expression<Func<SetPropertyCalls<Remediation>, SetPropertyCalls<Remediation>>> updateDefinition,
    CancellationToken cancellationToken = default)
    {
        return await _workflowManagerDbContext.Remediations
        .Where(u => u.Id == filterId)
        .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    public async Task<IEnumerable<Remediation?>> GetByWorkflowId(string requestWorkflowId, CancellationToken cancellationToken)
    {
        // The results are tracked and unordered; an unknown workflow id yields an empty list, not
        // null.
        return await _workflowManagerDbContext.Remediations
            .Where(o => string.Equals(o.WorkflowId, requestWorkflowId))
            .ToListAsync(cancellationToken);
    }

}
