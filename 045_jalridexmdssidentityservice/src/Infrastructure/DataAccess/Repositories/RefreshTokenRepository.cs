/*
 * Stores refresh tokens in the Tokens set and removes them in bulk. Every delete goes through
 * ExecuteTenantDeleteAsync and updates go through ExecuteAuditedUpdateAsync, both given the
 * injected tenant provider. Reads are no-tracking, and inserts use the change tracker and
 * SaveChangesAsync. A token is expired when Expires is earlier than DateTime.UtcNow and active
 * when it is later, so a token expiring at exactly that instant belongs to neither set. Session
 * pruning loads active tokens grouped by user, then issues one delete per user.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;

using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdss.identity.service;


[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class RefreshTokenRepository : IRefreshTokenRepository
{

    private readonly IdentityDbContext _dbContext;
    private readonly ITenantProvider _tenantProvider;

    public RefreshTokenRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }
    public async Task<AuthToken?> GetByTokenString(string tokenString, CancellationToken cancellationToken = default)
    {
        // If several rows carry the same token string, the one with the greatest Id is returned.
        var token = await _dbContext.Tokens.AsNoTracking().OrderByDescending(o => o.Id).FirstOrDefaultAsync(e => object.Equals(e.TokenString ,tokenString),cancellationToken);
        return token;
    }

    public async Task<IEnumerable<AuthToken>> GetAll(CancellationToken cancellationToken = default)
    {
        var tokens = await _dbContext.Tokens.AsNoTracking().ToListAsync(cancellationToken);
        return tokens;
    }


    public async Task<IEnumerable<AuthToken>> GetAllExpiredByUserId(string userId, CancellationToken cancellationToken = default)
    {
        // Returns an empty list, not null, when the user has no expired tokens.
        var tokens = await _dbContext.Tokens.AsNoTracking().Where(e => e.UserId == userId && e.Expires < DateTime.UtcNow).ToListAsync(cancellationToken);
        return tokens;
    }


    public async Task<bool> Add(AuthToken token, CancellationToken cancellationToken = default)
    {
        _dbContext.Tokens.Add(token);
        var result = await _dbContext.SaveChangesAsync(cancellationToken);
        // True when the insert wrote at least one entry.
        return result > 0;
    }

    public async Task<bool> Update(string id,Expression<Func<Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<AuthToken>, Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<AuthToken>>> updateDefinition, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Tokens
                                   .Where(u => u.Id == id)
                                   .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        return result > 0;
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        // False when the delete reports zero rows, for example when no token has this id.
        var result = await _dbContext.Tokens.Where(o => o.Id == id).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return result > 0;
    }

    public async Task<bool> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.Tokens.Where(o => o.UserId == userId).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        // True for any non-negative count, including zero.
        return result >= 0;
    }
    /// <summary>
    /// Only users holding more than one active token are touched. For each of them, every active
    /// token is deleted except those whose string equals decryptedCurrentRefreshToken. For example,
    /// a user with three active tokens, one matching, loses two; a user with two active tokens,
    /// neither matching, loses both; a user with one active token keeps it. The matching token
    /// still counts toward the more-than-one test, and expired tokens are left alone.
    /// </summary>
    public async Task<bool> DeleteMultipleSessionsExceptCurrentUser(string decryptedCurrentRefreshToken, CancellationToken cancellationToken = default)
    {
        // Get users with more than one token
        var multiSessionUsers = await _dbContext.Tokens
            .Where(t => t.Expires > DateTime.UtcNow)  // Only consider active tokens
            .GroupBy(t => t.UserId)
            .Where(g => g.Count() > 1)  // Only groups with more than 1 token
            .Select(g => new { UserId = g.Key, Tokens = g.Where(t => t.TokenString != decryptedCurrentRefreshToken) })
            .ToListAsync(cancellationToken);

        foreach (var userGroup in multiSessionUsers)
        {
            // The ids are collected first so the delete can filter them with Contains.
            var tokenIdsToDelete = userGroup.Tokens.Select(t => t.Id).ToList();

            // The list is empty when every remaining token in the group matched the current
            // string, and the delete is skipped then.
            if (tokenIdsToDelete.Count > 0)
            {
                await _dbContext.Tokens
                    .Where(t => tokenIdsToDelete.Contains(t.Id))
                    .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
            }
        }

        // Returns true whether or not anything was deleted; failures surface as exceptions.
        return true;
    }
    public async Task<(bool success, int deletedCount)> DeleteAllByUserIdWithCount(string userId, CancellationToken cancellationToken = default)
    {
        var deletedCount = await _dbContext.Tokens.Where(o => o.UserId == userId).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        // Success is true for any non-negative count, so callers must read deletedCount to learn
        // whether any tokens were removed.
        return (deletedCount >= 0, deletedCount);
    }

    public async Task<bool> DeleteAllExpiredTokens(CancellationToken cancellationToken = default)
    {
        // Not limited to one user: every expired token in the set matches the filter.
        var deletedCount = await _dbContext.Tokens.Where(o => o.Expires < DateTime.UtcNow).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return deletedCount >= 0;
    }

    public async Task<(bool success, int deletedCount)> DeleteAllExpiredTokensWithCount(CancellationToken cancellationToken = default)
    {
        // Uses the same filter as DeleteAllExpiredTokens, but also returns the count.
        var deletedCount = await _dbContext.Tokens.Where(o => o.Expires < DateTime.UtcNow).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        return (deletedCount >= 0, deletedCount);
    }
}
