/*
 * Reads and writes workflows through the injected database context. Each read loads workflows
 * together with their Filters and Remediations. The single-row reads sort by Id descending, so the
 * match with the highest Id is returned. Writes either save a tracked entity or run a statement
 * filtered by id, and only the delete and update statements receive the tenant provider.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class WorkflowRepository(
    WorkflowManagerDbContext workflowManagerDbContext,
    ITenantProvider tenantProvider) : IWorkflowRepository
{
    /// <summary>
    /// Unlike the other reads, this query is tracked, so later edits to the returned workflow are
    /// written by the context's next SaveChangesAsync. Returns null when no row has this id.
    /// </summary>
    public async Task<Workflow?> GetById(
        string workflowId,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .Include(w => w.Filters)
            .Include(w => w.Remediations)
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(w => object.Equals(w.Id, workflowId), cancellationToken);
    }

    /// <summary>
    /// When several workflows have type Default, the one with the greatest Id is returned; returns
    /// null when none does.
    /// </summary>
    public async Task<Workflow?> GetDefault(CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .AsNoTracking()
            .Include(w => w.Filters)
            .Include(w => w.Remediations)
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(w => object.Equals(w.Type, WorkflowType.Default), cancellationToken);
    }

    /// <summary>
    /// Returns the workflow with the greatest Id, or null when the table is empty.
    /// </summary>
    public async Task<Workflow?> GetFirst(CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .AsNoTracking()
            .Include(w => w.Filters)
            .Include(w => w.Remediations)
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<IEnumerable<Workflow>> GetAll(CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .AsNoTracking()
            .Include(w => w.Filters)
            .Include(w => w.Remediations)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A workflow matches when the pool is either its main pool or its failover pool.
    /// </summary>
    public async Task<IEnumerable<Workflow>> GetAllByScanPoolId(
        string scanPoolId,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .AsNoTracking()
            .Include(w => w.Filters)
            .Include(w => w.Remediations)
            .Where(w => object.Equals(w.ScanPoolId, scanPoolId)
                || object.Equals(w.FailOverScanPoolId, scanPoolId))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns true when SaveChangesAsync reports at least one written row.
    /// </summary>
    public async Task<bool> Add(
        Workflow workflow,
        CancellationToken cancellationToken = default)
    {
        workflowManagerDbContext.Workflows.Add(workflow);
        return await workflowManagerDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Delete(
        string workflowId,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .Where(b => b.Id == workflowId)
            .ExecuteTenantDeleteAsync(tenantProvider, cancellationToken) > 0;
    }

    /// <summary>
    /// updateDefinition is an EF Core setter chain, for example s =&gt; s.SetProperty(w =&gt;
    /// w.Name, "New"). The result is true when at least one row was updated.
    /// </summary>
    public async Task<bool> Update(
        string workflowId,
        System.Linq.Expressions.Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        return await workflowManagerDbContext.Workflows
            .Where(u => u.Id == workflowId)
            .ExecuteAuditedUpdateAsync(updateDefinition, tenantProvider, cancellationToken) > 0;
    }
}
