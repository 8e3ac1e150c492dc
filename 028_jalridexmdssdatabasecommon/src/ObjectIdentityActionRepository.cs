/*
 * Manages ObjectIdentityAction rows: inserts, deletion and listing by ObjectIdentityId, and a
 * batched purge of rows older than a given date. The purge repeats a raw PostgreSQL delete whose
 * batch size comes from an AdaptivePageSizer. After each batch it passes the deleted count and
 * elapsed time back to the sizer, then waits for whatever delay the sizer returns. Tenant scoping
 * goes through ITenantProvider, and the raw SQL adds a tenant filter only when multi-tenancy is
 * enabled.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class ObjectIdentityActionRepository : IObjectIdentityActionRepository
{
    private readonly FilesDbContext objectsDbContext;
    private readonly ITenantProvider _tenantProvider;
    public ObjectIdentityActionRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
    {
        this.objectsDbContext = objectsDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<bool> Add(ObjectIdentityAction objectIdentityAction, CancellationToken cancellationToken = default)
    {
        objectsDbContext.ObjectIdentityActions.Add(objectIdentityAction);
        return await objectsDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// Despite the name, only the single action passed in is added before saving.
    /// </summary>
    public async Task<bool> AddRange(ObjectIdentityAction objectIdentityAction, CancellationToken cancellationToken = default)
    {
        objectsDbContext.ObjectIdentityActions.AddRange(objectIdentityAction);
        return await objectsDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// The result is true when the delete helper reports at least one removed row.
    /// </summary>
    public async Task<bool> DeleteByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
    {
        var result = await objectsDbContext.ObjectIdentityActions
            .Where(o => o.ObjectIdentityId == objectIdentityId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);

        return result > 0;
    }

    /// <summary>
    /// Deletes in rounds and returns the sum across all of them. Another round runs only if the
    /// last one deleted as many rows as its requested size. For example, with a size of 500,
    /// deleting 500 rows repeats the loop, while deleting 320 ends it. The size is read before each
    /// query because the sizer may change it between rounds.
    /// </summary>
    public async Task<int> DeleteOldObjectIdentityActions(DateTime dateTime, CancellationToken cancellationToken = default)
    {
        int totalDeleted = 0;
        var sizer = new AdaptivePageSizer(500, 200, 50_000, 2000, 5000);
        int currentBatchSize;
        int deletedInBatch;

        do
        {
            // Cancellation is checked before each batch starts, and the delay between batches can
            // also be cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            currentBatchSize = sizer.CurrentPageSize;
            var stopwatch = Stopwatch.StartNew();

            // PostgreSQL doesn't support DELETE with LIMIT directly, so we use a subquery.
            string multiTenantCondition = EnvironmentVariable.MultiTenantEnabled ? "\n AND \"TenantId\" = @tenantId" : string.Empty;
            // SKIP LOCKED skips rows that other transactions hold locked. A batch can therefore
            // delete fewer rows than the limit even while older rows remain, and that ends the
            // loop.
            string query = @$"
                DELETE FROM object_identity_actions
                WHERE ""Id"" IN (
                    SELECT ""Id""
                    FROM object_identity_actions
                    WHERE ""Date"" < @dateTime{ multiTenantCondition }
                    LIMIT @batchSize
                    FOR UPDATE SKIP LOCKED
                )";

            // The tenantId parameter is added under the same flag that adds the tenant condition
            // to the SQL, so the parameter list and the query text stay matched.
            var parameters = new List<NpgsqlParameter>
            {
                new NpgsqlParameter("dateTime", dateTime),
                new NpgsqlParameter("batchSize", currentBatchSize)
            };
            if (EnvironmentVariable.MultiTenantEnabled)
            {
                parameters.Add(new NpgsqlParameter("tenantId", _tenantProvider.TenantId));
            }

            deletedInBatch = await objectsDbContext.Database.ExecuteSqlRawAsync(query, parameters, cancellationToken);

            stopwatch.Stop();

            totalDeleted += deletedInBatch;
            // The sizer receives the deleted count and elapsed milliseconds and returns a pause
            // that is applied only when it is positive.
            var delayTime = sizer.RecordBatchResult(deletedInBatch, stopwatch.ElapsedMilliseconds);

            if (deletedInBatch > 0)
            {
                Log.Information("Deleted {DeletedInBatch} old object identity actions (total: {TotalDeleted})", deletedInBatch, totalDeleted);
            }

            if (delayTime > TimeSpan.Zero)
            {
                await Task.Delay(delayTime, cancellationToken);
            }

        } while (deletedInBatch >= currentBatchSize);

        // The sizer summary and the total are logged once, after the final batch.
        sizer.LogSummary();
        Log.Information("Cleaned up old object identity actions. Total deleted count: {TotalDeleted}", totalDeleted);
        return totalDeleted;
    }

    /// <summary>
    /// Results are tracked by the context and come back in no set order.
    /// </summary>
    public async Task<List<ObjectIdentityAction>> GetAllByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = default)
    {
        return await objectsDbContext.ObjectIdentityActions
                                .Where(o => string.Equals(o.ObjectIdentityId, objectIdentityId))
                                .ToListAsync(cancellationToken);
    }
}
