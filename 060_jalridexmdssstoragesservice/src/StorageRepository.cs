/*
 * Reads and writes StorageSql rows through one StoragesDbContext: lookups by id, name, group,
 * account or client id, full and paged listings, counts and writes. Reads other than GetById use
 * AsNoTracking, so their results are detached. GetAllPagedFilteredAndSorted builds its query in
 * FilterAndSortStorageQuery, which applies the id, name, status and type filters and a name
 * ordering before Skip and Take. Updates and deletes run through extension calls that receive the
 * ITenantProvider, and UpdateAccount reuses Update.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

using jalridex.mdcs.common;

using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class StorageRepository : IStorageRepository
{
    private StoragesDbContext _storagesDbContext;
    private readonly ITenantProvider _tenantProvider;

    public StorageRepository(StoragesDbContext storagesDbContext, ITenantProvider tenantProvider)
    {
        _storagesDbContext = storagesDbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<StorageSql?> GetById(string storageId, CancellationToken cancellationToken = default)
    {
        // FindAsync looks among entities this context already tracks before querying, and returns
        // a tracked entity.
        return await _storagesDbContext.Storages.FindAsync(new object[] { storageId }, cancellationToken);
    }

    public async Task<StorageSql?> GetByName(string name, CancellationToken cancellationToken = default)
    {
        // Ordering by Id descending before FirstOrDefault resolves duplicate names to the row
        // whose string Id sorts highest in the database, for example "s2" over "s1".
        return await _storagesDbContext.Storages.AsNoTracking().OrderByDescending(o => o.Id).FirstOrDefaultAsync(e => object.Equals(e.Name, name), cancellationToken);
    }

    public async Task<IEnumerable<StorageSql>> GetByGroupId(string groupId, CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Storages.AsNoTracking().Where(e => object.Equals(e.GroupId, groupId)).ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<StorageSql>> GetByAccountId(string accountId, CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Storages.AsNoTracking().Where(e => object.Equals(e.AccountId, accountId)).ToListAsync(cancellationToken);
    }

    public async Task<StorageSql?> GetByClientId(string clientId, CancellationToken cancellationToken = default)
    {
        // Applies the same rule to client ids: among duplicates, the highest Id wins.
        return await _storagesDbContext.Storages.AsNoTracking().OrderByDescending(o => o.Id).FirstOrDefaultAsync(e => object.Equals(e.ClientId, clientId), cancellationToken);
    }

    public async Task<IEnumerable<StorageSql>> GetAll(CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Storages.AsNoTracking().ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<StorageSql>> GetAllPagedFilteredAndSorted(
        StorageEnumerationFilter storageEnumerationFilter,
        CancellationToken cancellationToken = default)
    {
        var query = _storagesDbContext.Storages.AsNoTracking();
        query = FilterAndSortStorageQuery(query, storageEnumerationFilter);

        // Skip and Take run after the query is ordered by Name, so pages follow name order;
        // StartIndex 20 with Count 10 returns the 21st to 30th matching rows.
        return await query
                     .Skip(storageEnumerationFilter.StartIndex)
                     .Take(storageEnumerationFilter.Count)
                     .ToListAsync(cancellationToken);
    }

    public async Task<int> CountAll(CancellationToken cancellationToken = default)
    {
        return await _storagesDbContext.Storages.AsNoTracking().CountAsync(cancellationToken);
    }

    public async Task<bool> Add(StorageSql storage, CancellationToken cancellationToken = default)
    {
        _storagesDbContext.Storages.Add(storage);
        // SaveChangesAsync writes every pending change in this context, not just this storage;
        // true means at least one row was written.
        return await _storagesDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string storageId, Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var rows = await _storagesDbContext.Storages
             .Where(u => u.Id == storageId)
             .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);

        // False when the update call reports zero affected rows, such as for an unknown id.
        return rows > 0;
    }

    public async Task<(bool success, int updatedCount)> UpdateWithCount(string storageId, Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var rows = await _storagesDbContext.Storages
             .Where(u => u.Id == storageId)
             .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);

        // Unlike Update, zero affected rows still counts as success, giving (true, 0) for an
        // unknown id; only the count distinguishes a miss.
        return (rows >= 0, rows);
    }

    public async Task<bool> Delete(string storageId, CancellationToken cancellationToken = default)
    {
        var rows = await _storagesDbContext.Storages
            .Where(b => b.Id == storageId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);

        // True only when the delete call reports at least one row removed.
        return rows > 0;
    }

    public async Task<bool> UpdateAccount(string accountId, string storageCredentials, string storageId, CancellationToken cancellationToken = default)
    {
        // Delegates to Update, so the result is false when no storage matches storageId.
        return await Update(storageId, updateDefinition:
                                       u => u
                                           .SetProperty(b => b.AccountId, accountId),
                                       cancellationToken: cancellationToken);
    }

    private static IQueryable<StorageSql> FilterAndSortStorageQuery(IQueryable<StorageSql> query, StorageEnumerationFilter storageEnumerationFilter)
    {
        // Null means no restriction, while an empty list yields no rows because Contains matches
        // nothing.
        if (storageEnumerationFilter.AllowedStorageIds != null)
        {
            // Turning the ids into a list gives the provider a concrete collection to translate
            // Contains into an SQL membership test.
            var allowedIds = storageEnumerationFilter.AllowedStorageIds.ToList();
            query = query.Where(s => allowedIds.Contains(s.Id));
        }

        if (storageEnumerationFilter.CustomStorageFilter != null)
        {
            var filter = storageEnumerationFilter.CustomStorageFilter;
            if (!string.IsNullOrWhiteSpace(filter.SearchFilter))
            {
                // PostgreSQL ILIKE is truly case-insensitive for all Unicode characters
                string escapedSearch = filter.SearchFilter.Trim().Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                // Backslash is escaped before % and _, so the escapes added afterwards are not
                // doubled. The trimmed input 50%_a becomes 50\%\_a and matches any name containing
                // that literal text, with backslash as the escape character.
                query = query.Where(s => EF.Functions.ILike(s.Name, $"%{escapedSearch}%", "\\"));
            }

            if (filter.StatusFilter != null)
            {
                // The nullable filter's value is cast to StorageStatusType so it compares against
                // the column's type.
                query = query.Where(s => s.Status == (StorageStatusType)filter.StatusFilter.Value);
            }

            if (filter.TypeFilter != null)
            {
                // Cast to StorageVendorType in the same way; each filter present is ANDed with the
                // others.
                query = query.Where(s => s.VendorType == (StorageVendorType)filter.TypeFilter.Value);
            }
        }

        // Any SortingOrder other than Ascending or Descending throws ArgumentException while the
        // query is built, before it runs.
        query = storageEnumerationFilter.SortingOrder switch
        {
            SortingOrderDto.Ascending => query.OrderBy(s => s.Name),
            SortingOrderDto.Descending => query.OrderByDescending(s => s.Name),
            _ => throw new ArgumentException(nameof(storageEnumerationFilter.SortingOrder)),
        };

        return query;
    }
}
