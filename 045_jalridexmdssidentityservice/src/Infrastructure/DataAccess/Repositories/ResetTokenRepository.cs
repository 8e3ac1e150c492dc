/*
 * Stores and looks up reset tokens in the ResetTokens set. Create inserts through the change
 * tracker and SaveChangesAsync, GetBySecureToken reads without tracking, and DeleteByUserId
 * removes a user's tokens through ExecuteTenantDeleteAsync with the injected tenant provider.
 */
using Microsoft.EntityFrameworkCore;

using jalridex.mdcs.common;
using jalridex.mdcs.common;

using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;


[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
internal sealed class ResetTokenRepository : IResetTokenRepository
{

    private readonly IdentityDbContext _dbContext;
    private readonly ITenantProvider _tenantProvider;

    public ResetTokenRepository(IdentityDbContext dbContext, ITenantProvider tenantProvider)
    {
        _dbContext = dbContext;
        _tenantProvider = tenantProvider;
    }
    public async Task<ResetToken?> GetBySecureToken(string secureToken, CancellationToken cancellationToken = default)
    {
        // Null when no token matches; when several match, the one with the greatest Id is
        // returned.
        var passwordResetToken = await _dbContext.ResetTokens.AsNoTracking().OrderByDescending(o => o.Id).FirstOrDefaultAsync(e => object.Equals(e.SecureToken, secureToken), cancellationToken);
        return passwordResetToken;
    }



    public async Task<bool> Create(ResetToken token, CancellationToken cancellationToken = default)
    {
        _dbContext.ResetTokens.Add(token);
        var result = await _dbContext.SaveChangesAsync(cancellationToken);
        // True when at least one entry was written.
        return result > 0;
    }

    public async Task<bool> DeleteByUserId(string userId, CancellationToken cancellationToken = default)
    {
        var result = await _dbContext.ResetTokens.Where(o => o.UserId == userId).ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
        // True for any non-negative count, so a user without reset tokens still yields true.
        return result >= 0;
    }

}
