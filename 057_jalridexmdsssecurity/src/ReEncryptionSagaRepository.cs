/*
 * Stores and queries re-encryption saga records through the shared database context. Add and
 * Update each save at once and report whether anything was written. The two status queries look
 * only at sagas marked InProgress: one answers whether any exists, the other lists those started
 * before a cutoff.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.database.common;

namespace jalridex.mdss.security;

public interface IReEncryptionSagaRepository
{
    Task<ReEncryptionSaga?> GetById(string id, CancellationToken cancellationToken = default);
    Task<bool> Add(ReEncryptionSaga saga, CancellationToken cancellationToken = default);
    Task<bool> Update(ReEncryptionSaga saga, CancellationToken cancellationToken = default);
    Task<bool> AnyReEncryptionInProgress(CancellationToken cancellationToken);
    Task<List<ReEncryptionSaga>> GetStuckSagas(DateTime cutoffTime, CancellationToken cancellationToken = default);
}
public class ReEncryptionSagaRepository : IReEncryptionSagaRepository
{
    private readonly CommonDbContext _infrastructureDbContext;

    public ReEncryptionSagaRepository(CommonDbContext infrastructureDbContext)
    {
        _infrastructureDbContext = infrastructureDbContext;
    }

    public async Task<ReEncryptionSaga?> GetById(string id, CancellationToken cancellationToken = default)
    {
        // FindAsync first checks entities the context already tracks before querying the database,
        // and yields null when no saga has this key.
        return await _infrastructureDbContext.ReEncryptionSagas.FindAsync([id], cancellationToken);
    }

    public async Task<bool> Add(ReEncryptionSaga saga, CancellationToken cancellationToken = default)
    {
        _infrastructureDbContext.ReEncryptionSagas.Add(saga);
        // SaveChangesAsync also writes any other pending changes in this context, so the returned
        // count can include them; true only means at least one entry was written.
        var result = await _infrastructureDbContext.SaveChangesAsync(cancellationToken);
        return result > 0;
    }
    
    public async Task<bool> Update(ReEncryptionSaga saga, CancellationToken cancellationToken = default)
    {
        // Update marks every property as modified, so all columns are written even if unchanged,
        // and attaches the instance if the context does not track it yet.
        _infrastructureDbContext.ReEncryptionSagas.Update(saga);
        var result = await _infrastructureDbContext.SaveChangesAsync(cancellationToken);
        return result > 0;
    }

    public async Task<bool> AnyReEncryptionInProgress(CancellationToken cancellationToken)
    {
        return await _infrastructureDbContext.ReEncryptionSagas.AnyAsync(s => s.Status == ReEncryptionSagaStatus.InProgress, cancellationToken);
    }

    public async Task<List<ReEncryptionSaga>> GetStuckSagas(DateTime cutoffTime, CancellationToken cancellationToken = default)
    {
        // The comparison is strict: with a cutoff of 10:00, a saga started at 09:59 is returned
        // and one started at exactly 10:00 is not.
        return await _infrastructureDbContext.ReEncryptionSagas
            .Where(saga => saga.Status == ReEncryptionSagaStatus.InProgress && saga.StartTime < cutoffTime)
            .ToListAsync(cancellationToken);
    }
}
