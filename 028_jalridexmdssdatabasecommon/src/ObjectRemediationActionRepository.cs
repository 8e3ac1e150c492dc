/*
 * Writes and removes remediation-action rows, keyed by file id, in the files database context.
 * Inserts go through change tracking and SaveChangesAsync. Deletes and updates run as set-based
 * statements that never load entities, and each of them is given the tenant provider held since
 * construction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

/// <summary>
/// Implementation of <see cref="IObjectRemediationActionRepository"/> interface.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class ObjectRemediationActionRepository : IObjectRemediationActionRepository
{
    private readonly FilesDbContext _objectsDbContext;
    private readonly ITenantProvider _tenantProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectRemediationActionRepository"/>
    /// </summary>
    public ObjectRemediationActionRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
    {
        _objectsDbContext = objectsDbContext;
        _tenantProvider = tenantProvider;
    }

    /// <inheritdoc/>
    public Task AddRange(IEnumerable<ObjectRemediationAction> objectRemediationActionsSqls, CancellationToken cancellationToken = default)
    {
        _objectsDbContext.ObjectRemediationActions.AddRange(objectRemediationActionsSqls);
        // The row count from SaveChangesAsync is dropped because the method returns it only as a
        // plain Task. An empty sequence saves nothing and still completes.
        return _objectsDbContext.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc/>
    public async Task<bool> DeleteByIds(IEnumerable<string> fileIds, CancellationToken cancellationToken = default)
    {
        // The id list becomes a single set-based delete. An empty list matches no rows, so the
        // result is false.
        var updatedEntities = await _objectsDbContext.ObjectRemediationActions
            .Where(o => fileIds.Contains(o.FileId))
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return updatedEntities > 0;
    }

    /// <inheritdoc/>
    public async Task<bool> Update(string fileId, Expression<Func<SetPropertyCalls<ObjectRemediationAction>, SetPropertyCalls<ObjectRemediationAction>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // Every row with this file id receives the same property assignments, and the result is
        // true when at least one row changed.
        var updatedEntities = await _objectsDbContext.ObjectRemediationActions
            .Where(o => o.FileId == fileId)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        return updatedEntities > 0;
    }
}
