/*
 * Reads and replaces OCM information through the common database context, treating the row with
 * the greatest Id as the current one.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class OcmInformationRepository : IOcmInformationRepository
{
    private readonly CommonDbContext _infrastructureDbContext;

    public OcmInformationRepository(CommonDbContext infrastructureDbContext)
    {
        _infrastructureDbContext = infrastructureDbContext;
    }

    /// <inheritdoc />
    public async Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default)
    {
        // Descending Id order makes the first row the one with the highest Id. Results are
        // untracked, so callers get detached copies, or null when the table is empty.
        return await _infrastructureDbContext.OcmInformation
            .AsNoTracking()
            .OrderByDescending(r => r.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default)
    {
        // Clearing first drops any entity already tracked with the same key, which would otherwise
        // make Update throw. Update then marks every property modified, so all columns are
        // written.
        _infrastructureDbContext.ChangeTracker.Clear();
        _infrastructureDbContext.OcmInformation.Update(ocmInformation);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
