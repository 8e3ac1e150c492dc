/*
 * Reads and writes ExternalLogger rows through LoggingDbContext. List reads use AsNoTracking, so
 * the returned objects are not watched for changes. Add and the entity overload of Update go
 * through the change tracker and SaveChangesAsync. The id-based Update and Delete send the tenant
 * provider to extension methods that run the statement directly. Each write reports success as "at
 * least one row affected".
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

internal sealed class ExternalLoggerRepository : IExternalLoggerRepository
{
    private LoggingDbContext db;
    private ITenantProvider tenantProvider;

    public ExternalLoggerRepository(LoggingDbContext loggingDbContext, ITenantProvider tenantProvider)
    {
        db = loggingDbContext;
        this.tenantProvider = tenantProvider;
    }

    public async Task<ExternalLogger?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // FindAsync looks up the single-column key Id and can return an instance already tracked
        // by this context without querying the database.
        return await db.ExternalLoggers.FindAsync([id], cancellationToken);
    }

    public async Task<IEnumerable<ExternalLogger>> GetAll(CancellationToken cancellationToken = default)
    {
        return await db.ExternalLoggers
            .AsNoTracking()
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<ExternalLogger>> GetAllByType(ExternalLoggerType externalLoggerType, CancellationToken cancellationToken = default)
    {
        return await db.ExternalLoggers
            .AsNoTracking()
            .Where(e => e.LoggerType == externalLoggerType)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> Add(ExternalLogger externalLogger, CancellationToken cancellationToken = default)
    {
        db.ExternalLoggers.Add(externalLogger);
        var rowsAffected = await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return rowsAffected > 0;
    }

    /// <summary>
    /// Update attaches the whole object and marks it modified, so every mapped column is written
    /// from the values it carries; on a relational provider, a key with no matching row makes EF
    /// Core throw DbUpdateConcurrencyException instead of returning false.
    /// </summary>
    public async Task<bool> Update(ExternalLogger updatedExternalLogger, CancellationToken cancellationToken = default)
    {
        db.ExternalLoggers.Update(updatedExternalLogger);
        var rowsAffected = await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return rowsAffected > 0;
    }

    /// <summary>
    /// The caller's SetProperty chain becomes a set-based update limited to the row with this Id,
    /// so false means no row matched.
    /// </summary>
    public async Task<bool> Update(
        string id,
        Expression<Func<SetPropertyCalls<ExternalLogger>, SetPropertyCalls<ExternalLogger>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        var rowsAffected = await db.ExternalLoggers
            .Where(u => u.Id == id)
            .ExecuteAuditedUpdateAsync(updateDefinition, tenantProvider, cancellationToken)
            .ConfigureAwait(false);
        return rowsAffected > 0;
    }

    public async Task<bool> UpdateStatus(string id, bool isEnabled, CancellationToken cancellationToken = default)
    {
        // UpdateStatus("a", false) becomes one SetProperty on IsEnabled for row "a", handled by
        // the id-based Update above.
        return await Update(
            id,
            setters => setters.SetProperty(b => b.IsEnabled, isEnabled),
            cancellationToken);
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        var rowsAffected = await db.ExternalLoggers
            .Where(b => b.Id == id)
            .ExecuteTenantDeleteAsync(tenantProvider, cancellationToken)
            .ConfigureAwait(false);
        return rowsAffected > 0;
    }
}
