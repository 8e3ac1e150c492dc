/*
 * Reads and writes single sign-on configuration rows through the common database context. Reads
 * are untracked and ordered by descending Id. The single-row lookups return the highest-Id row
 * that passes their filters, and GetAll lists every row in that same order. Writes attach or add
 * the given entity and save, reporting true when a row was written.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class SsoConfigRepository : ISsoConfigRepository
{
    private readonly CommonDbContext _infrastructureDbContext;

    public SsoConfigRepository(CommonDbContext infrastructureDbContext)
    {
        _infrastructureDbContext = infrastructureDbContext;
    }

    /// <inheritdoc />
    public async Task<SsoConfig?> GetFirst(CancellationToken cancellationToken = default)
    {
        return await _infrastructureDbContext.SsoConfig
            .AsNoTracking()
            .OrderByDescending(c => c.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<SsoConfig>> GetAll(CancellationToken cancellationToken = default)
    {
        return await _infrastructureDbContext.SsoConfig
            .AsNoTracking()
            .OrderByDescending(c => c.Id)
            .ToListAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<SsoConfig?> GetByFilter(SingleSignOnProvider? provider, SingleSignOnType? type, CancellationToken cancellationToken = default)
    {
        // Each non-null filter adds a Where clause. With both filters null, the query equals
        // GetFirst. With only a provider given, it returns the highest-Id row for that provider,
        // of any type.
        var query = _infrastructureDbContext.SsoConfig
            .AsNoTracking()
            .AsQueryable();
        if (provider != null)
        {
            query = query.Where(c => c.SsoProvider == provider);
        }

        if (type != null)
        {
            query = query.Where(c => c.SsoType == type);
        }

        return await query.OrderByDescending(c => c.Id).FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> Update(SsoConfig updatedSsoConfig, CancellationToken cancellationToken = default)
    {
        // Update marks every property modified, so the whole row is rewritten from the passed
        // instance.
        _infrastructureDbContext.SsoConfig.Update(updatedSsoConfig);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> Add(SsoConfig ssoConfig, CancellationToken cancellationToken = default)
    {
        // Each call inserts another row; existing rows with the same provider or type are not
        // checked.
        _infrastructureDbContext.SsoConfig.Add(ssoConfig);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
