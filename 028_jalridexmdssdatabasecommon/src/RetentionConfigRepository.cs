/*
 * Persists retention configuration in the common database context by reading the highest-Id row,
 * overwriting a row, or inserting one. Update clears tracking first so that a detached copy from
 * GetFirst can be written back.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

/// <inheritdoc cref="IRetentionConfigRepository" />
[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class RetentionConfigRepository : IRetentionConfigRepository
{
    private readonly CommonDbContext _infrastructureDbContext;

    public RetentionConfigRepository(CommonDbContext infrastructureDbContext)
    {
        _infrastructureDbContext = infrastructureDbContext;
    }

    /// <inheritdoc />
    public async Task<RetentionConfig?> GetFirst(CancellationToken cancellationToken = default)
    {
        // Returns null when no row exists; with several rows, it returns the one with the highest
        // Id.
        return await _infrastructureDbContext.RetentionsConfig
            .AsNoTracking()
            .OrderByDescending(r => r.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> Update(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default)
    {
        // Without this clear, an instance with the same key tracked earlier on this context would
        // make Update throw.
        _infrastructureDbContext.ChangeTracker.Clear();
        _infrastructureDbContext.RetentionsConfig.Update(updatedRetentionConfig);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> Add(RetentionConfig retentionConfig, CancellationToken cancellationToken = default)
    {
        // Each call inserts another row; existing rows are not checked.
        _infrastructureDbContext.RetentionsConfig.Add(retentionConfig);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
