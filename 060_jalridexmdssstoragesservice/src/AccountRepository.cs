/*
 * Reads and writes AccountSql rows through StoragesDbContext, whose Accounts set carries the
 * tenant filter registered in OnModelCreating. Every read uses AsNoTracking, and the list reads
 * sort by Id descending. Add goes through the change tracker and SaveChangesAsync. Update and
 * Delete run set-based commands through ExecuteAuditedUpdateAsync and ExecuteTenantDeleteAsync,
 * passing the tenant provider. Each write returns true only when at least one row was affected.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

internal sealed class AccountRepository: IAccountRepository
{
    private readonly StoragesDbContext _dbContext;
    private readonly ITenantProvider _tenantProvider;
    public AccountRepository(StoragesDbContext storagesDbContext, ITenantProvider tenantProvider)
    {
        _dbContext           = storagesDbContext;
        _tenantProvider      = tenantProvider;
    }

    public async Task<AccountSql?> GetById(string accountId, CancellationToken cancellationToken = default)
    {
        // Read from the database each time: a bulk update (Update below) leaves tracked entities stale.
        return await _dbContext.Accounts
            .AsNoTracking()
            .FirstOrDefaultAsync(e => e.Id == accountId, cancellationToken);
    }

    /// <summary>
    /// The model allows duplicate names. Ordering by Id descending picks the highest Id, compared
    /// as strings, when several match, and null is returned when none do.
    /// </summary>
    public async Task<AccountSql?> GetByName(string name, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(e => object.Equals(e.Name, name)
                , cancellationToken);
    }

    public async Task<IEnumerable<AccountSql>> GetByGroupId(string groupId, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
            .Where(e => object.Equals(e.AutodiscoveryDestinationGroupId, groupId))
            .ToListAsync(cancellationToken);
    }
    
    /// <summary>
    /// The nullable VendorType is cast to int? for the comparison, so accounts with no vendor type
    /// never match.
    /// </summary>
    public async Task<IEnumerable<AccountSql>> GetAllByVendorType(int vendorType, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
            .Where(e => (int?)e.VendorType == vendorType)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<AccountSql>> GetAll(CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .AsNoTracking()
            .OrderByDescending(o => o.Id)
            .ToListAsync(cancellationToken);
    }

    public async Task<int> CountAll(CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts.AsNoTracking().CountAsync(cancellationToken);
    }

    /// <summary>
    /// Tracks the new entity and saves it; returns true when the save reports any written entry.
    /// </summary>
    public async  Task<bool> Add(AccountSql account, CancellationToken cancellationToken = default)
    {
        _dbContext.Accounts.Add(account);
        return await _dbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// Matches by Id and applies the caller's SetProperty expression. False means no row with that
    /// id was updated, for instance when the id is unknown.
    /// </summary>
    public async Task<bool> Update(string id, Expression<Func<SetPropertyCalls<AccountSql>, SetPropertyCalls<AccountSql>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .Where(u => u.Id == id)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    /// <summary>
    /// Returns false when no row with the id was removed.
    /// </summary>
    public async Task<bool> Delete(string accountId, CancellationToken cancellationToken = default)
    {
        return await _dbContext.Accounts
            .Where(b => b.Id == accountId)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }
}
