/*
 * Persists ObjectIdentity rows, reads them with their ObjectIdentityActions loaded, and purges
 * identities that no file references. Lookups run untracked and return the greatest string Id
 * among the matches. Orphan cleanup visits ten tables, object_identity_hash_0 to
 * object_identity_hash_9, one after another. One AdaptivePageSizer is shared across all ten, so a
 * page size adjusted in one partition carries into the next. Within each partition, rows are paged
 * by Id with a single statement that locks a page, deletes the unreferenced rows, and reports the
 * page's last Id, its size and the deleted count.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using jalridex.mdcs.common;
using Microsoft.EntityFrameworkCore.Query;
using Serilog;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class ObjectIdentityRepository : IObjectIdentityRepository
{
    private readonly FilesDbContext objectsDbContext;
    private readonly ITenantProvider _tenantProvider;
    public ObjectIdentityRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
    {
        this.objectsDbContext = objectsDbContext;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Saves immediately. The result is true when at least one row was written.
    /// </summary>
    public async Task<bool> Add(ObjectIdentity objectIdentity, CancellationToken cancellationToken = default)
    {
        objectsDbContext.ObjectIdentity.Add(objectIdentity);
        return await objectsDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// Both the hash and the processing type must match.
    /// </summary>
    public async Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, ProcessingType processingType, CancellationToken cancellationToken = default)
    {
        return await objectsDbContext.ObjectIdentity
                                 .AsNoTracking()
                                 .Include(x => x.ObjectIdentityActions)
                                 .OrderByDescending(o => o.Id)
                                 .FirstOrDefaultAsync(o => o.ObjectIdentityHash == objectIdentityHash && o.ProcessingType == processingType, cancellationToken);
    }

    /// <summary>
    /// Ignores the processing type, so it can return an identity of a different type than the
    /// overload above would.
    /// </summary>
    public async Task<ObjectIdentity?> GetByObjectIdentityHash(string objectIdentityHash, CancellationToken cancellationToken = default)
    {
        return await objectsDbContext.ObjectIdentity
                                 .AsNoTracking()
                                 .Include(x => x.ObjectIdentityActions)
                                 .OrderByDescending(o => o.Id)
                                 .FirstOrDefaultAsync(o => o.ObjectIdentityHash == objectIdentityHash, cancellationToken);

    }

    /// <summary>
    /// Returns null when no identity has this Id.
    /// </summary>
    public async Task<ObjectIdentity?> GetById(string identityId, CancellationToken cancellationToken = default)
    {
        return await objectsDbContext.ObjectIdentity
                                 .AsNoTracking()
                                 .Include(x => x.ObjectIdentityActions)
                                 .OrderByDescending(o => o.Id)
                                 .FirstOrDefaultAsync(o => o.Id == identityId, cancellationToken);
    }

    /// <summary>
    /// Same pattern as the other audited updates: a single statement filtered by Id, and false when
    /// nothing was changed.
    /// </summary>
    public async Task<bool> Update(string identityId, Expression<Func<SetPropertyCalls<ObjectIdentity>, SetPropertyCalls<ObjectIdentity>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var result = await objectsDbContext.ObjectIdentity
                                       .Where(o => o.Id == identityId)
                                       .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        return result > 0;
    }

    /// <summary>
    /// Contains becomes an SQL IN list. An empty sequence matches no rows, so the result is false.
    /// </summary>
    public async Task<bool> DeleteByIds(IEnumerable<string> objectIdentitiesId, CancellationToken cancellationToken = default)
    {
        var result = await objectsDbContext.ObjectIdentity
                                        .Where(o => objectIdentitiesId.Contains(o.Id))
                                        .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return result > 0;
    }

    /// <summary>
    /// Partitions are processed one after another, not in parallel. Each partition's count is added
    /// to the total.
    /// </summary>
    public async Task<int> DeleteOrphanedObjectIdentities(CancellationToken cancellationToken = default)
    {
        var totalDeleted = 0;
        var sizer        = new AdaptivePageSizer(500, 200, 50_000, 2000, 5000);

        // Each value from 0 to 9 is inserted into a table name, so a partition number with no
        // matching table makes its query fail.
        const int partitionCount = 10;

        for (var partition = 0; partition < partitionCount; partition++)
        {
            totalDeleted += await DeletePartitionOrphansAsync(partition, sizer, cancellationToken);
        }

        sizer.LogSummary();
        return totalDeleted;
    }

    /// <summary>
    /// Runs raw Npgsql commands on the context's own connection and opens it if needed. It pages
    /// through one partition in Id order until a page comes back shorter than requested.
    /// </summary>
    private async Task<int> DeletePartitionOrphansAsync(int partition, AdaptivePageSizer sizer, CancellationToken cancellationToken)
    {
        var partitionTotal = 0;

        var conn = (NpgsqlConnection)objectsDbContext.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open)
            await conn.OpenAsync(cancellationToken);

        // MATERIALIZED makes the page be computed once, so the delete and the summary see the same
        // locked rows. Only page rows with no files row pointing at them are deleted. LastId is
        // the largest Id in the page, including rows kept, so the cursor moves past referenced
        // rows. For example, a 500-row page with 30 orphans yields PageSize 500, DeletedCount 30,
        // and LastId equal to the 500th Id.
        var sql = $@"WITH page AS MATERIALIZED (
    SELECT ""Id"" FROM ""object_identity_hash_{partition}""
    WHERE (@lastId IS NULL OR ""Id"" > @lastId)
    ORDER BY ""Id""
    LIMIT @pageSize
    FOR UPDATE SKIP LOCKED
),
deleted AS (
    DELETE FROM ""object_identity_hash_{partition}"" oi
    USING page
    WHERE oi.""Id"" = page.""Id""
    AND NOT EXISTS (
        SELECT 1 FROM files f WHERE f.""ObjectIdentityId"" = oi.""Id""
    )
    RETURNING oi.""Id""
)
SELECT
    (SELECT MAX(""Id"") FROM page)        AS ""LastId"",
    (SELECT COUNT(*) FROM page)::int    AS ""PageSize"",
    (SELECT COUNT(*) FROM deleted)::int AS ""DeletedCount""";

        // A null cursor makes the first page start from the lowest Id.
        string? lastId = null;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var currentPageSize = sizer.CurrentPageSize;
            var sw              = Stopwatch.StartNew();

            // A new command is built each round because the page size can change. It and the
            // reader are disposed at the end of each iteration.
            await using var cmd = new NpgsqlCommand(sql, conn);

            // The parameter is typed as text so that the DBNull sent for the first page still has
            // a type in the IS NULL and greater-than comparisons.
            cmd.Parameters.Add(new NpgsqlParameter("lastId", NpgsqlTypes.NpgsqlDbType.Text) { Value = lastId ?? (object)DBNull.Value });
            cmd.Parameters.Add(new NpgsqlParameter("pageSize", NpgsqlTypes.NpgsqlDbType.Integer) { Value = currentPageSize });

            await using var reader = await cmd.ExecuteReaderAsync(cancellationToken);

            // The final SELECT returns one row, so this break applies only if no row comes back.
            if (!await reader.ReadAsync(cancellationToken)) break;

            sw.Stop();

            var lastIdOrdinal = reader.GetOrdinal("LastId");
            // MAX over an empty page is NULL, so the cursor becomes null; that round then stops
            // through the short-page check below.
            lastId = await reader.IsDBNullAsync(lastIdOrdinal, cancellationToken)
                    ? null
                    : reader.GetString(lastIdOrdinal);

            var pageSize = reader.GetInt32(reader.GetOrdinal("PageSize"));

            var batchDeleted = reader.GetInt32(reader.GetOrdinal("DeletedCount"));
            if (batchDeleted > 0)
            {
                partitionTotal += batchDeleted;
            }

            // The sizer receives the deleted count, not the page size, together with the query
            // time.
            var delayTimespan = sizer.RecordBatchResult(batchDeleted, sw.ElapsedMilliseconds);
            if (delayTimespan > TimeSpan.Zero)
            {
                await Task.Delay(delayTimespan, cancellationToken);
            }

            // For example, asking for 2000 rows and getting 740 ends the partition. Rows skipped
            // because they were locked can also shorten a page, which ends the partition early.
            if (pageSize < currentPageSize)
                break;
        }

        // Logs the orphans removed from this partition only. The caller adds up the totals across
        // partitions.
        Log.Information("Deleted {DeletedCount} orphaned object identities from partition {Partition})", partitionTotal, partition);
        return partitionTotal;
    }
}
