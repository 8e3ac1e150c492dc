/*
 * Reads and writes API key rows through the injected IdentityDbContext, with one method for each
 * query shape. Lookups by value, by user or across all keys use no-tracking queries. GetById goes
 * through FindAsync and so returns a tracked entity. Inserts go through the change tracker and
 * SaveChangesAsync. Updates and deletes run as set-based statements directly against the database,
 * so no method depends on an earlier call or on shared state other than the context.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;

using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdss.identity.service;


[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class ApiKeyRepository : IApiKeyRepository
{

    /// <summary>
    /// Context shared by every method; Add calls SaveChangesAsync on it, so any other changes
    /// pending in the same context are saved at that point too.
    /// </summary>
    private readonly IdentityDbContext _dbContext;
    /// <summary>
    /// Only Update reads this, passing it to ExecuteAuditedUpdateAsync; the deletes here use plain
    /// ExecuteDeleteAsync.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    public ApiKeyRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }

    public async Task<IEnumerable<ApiKey>> GetAll(CancellationToken cancellationToken = default)
    {
        var apiKeys = await _dbContext.ApiKeys.AsNoTracking().ToListAsync(cancellationToken);
        return apiKeys;
    }

    public async Task<ApiKey?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // FindAsync checks entities this context already tracks before querying, and its result
        // stays tracked, unlike the other reads here.
        var apiKeys = await _dbContext.ApiKeys.FindAsync([id], cancellationToken);
        return apiKeys;
    }


    public async Task<ApiKey?> GetByValue(string value, CancellationToken cancellationToken = default)
    {
        // If several rows share the value, the one with the greatest Id is returned; null when
        // none match.
        var apiKeys = await _dbContext.ApiKeys.AsNoTracking().OrderByDescending(o => o.Id).FirstOrDefaultAsync(e => object.Equals(e.Value ,value),cancellationToken);
        return apiKeys;
    }

    public async Task<IEnumerable<ApiKey>> GetByUserId(string userId, CancellationToken cancellationToken = default)
    {
        var apiKeys = await _dbContext.ApiKeys.AsNoTracking().Where(e =>  e.UserId == userId).ToListAsync(cancellationToken);
        return apiKeys;
    }

    public async Task<ApiKey?> GetByUserIdLastCreated(string userId, CancellationToken cancellationToken = default)
    {
        // Picks the key with the latest CreatedAt, or null if the user has no keys.
        var apiKey = await _dbContext.ApiKeys.AsNoTracking().Where(e => e.UserId == userId).OrderByDescending(e => e.CreatedAt).FirstOrDefaultAsync(cancellationToken);
        return apiKey;
    }

    public async Task<bool> Add(ApiKey apiKey, CancellationToken cancellationToken = default)
    {
        _dbContext.ApiKeys.Add(apiKey);
        // True when at least one entry was written; a failed insert throws instead of returning
        // false.
        var result = await _dbContext.SaveChangesAsync(cancellationToken);
        return result > 0;
    }

    public async Task<bool> Update(string id,Expression<Func<Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<ApiKey>, Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<ApiKey>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        // Runs at once as a single statement without loading the entity; false when the count it
        // reports is zero, for example when no row has this id.
        var result = await _dbContext.ApiKeys
                                   .Where(u => u.Id == id)
                                   .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        return result > 0;
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        // Set-based delete that bypasses the change tracker; false when no row had this id.
        var result = await _dbContext.ApiKeys.Where(b => b.Id == id)
            .ExecuteDeleteAsync(cancellationToken);
        return result > 0;
    }

    public async Task<bool> DeleteByUserId(string userId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.ApiKeys.Where(b => b.UserId == userId)
                  .ExecuteDeleteAsync(cancellationToken);
        // A row count is never negative, so this returns true even when the user had no keys; only
        // an exception signals failure.
        return result >= 0;
    }

}
