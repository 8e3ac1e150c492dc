/*
 * Stores onboarding state through the common database context. Reads return the row with the
 * greatest Id untracked, updates overwrite a whole row, and adds insert a new one.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class OnboardingRepository : IOnboardingRepository
{
    private readonly CommonDbContext _infrastructureDbContext;

    public OnboardingRepository(CommonDbContext infrastructureDbContext)
    {
        _infrastructureDbContext = infrastructureDbContext;
    }

    /// <inheritdoc />
    public async Task<Onboarding?> GetFirst(CancellationToken cancellationToken = default)
    {
        // If there are two rows, the one with the higher Id is returned; if there are none, the
        // result is null.
        return await _infrastructureDbContext.Onboarding
            .AsNoTracking()
            .OrderByDescending(r => r.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> Update(Onboarding updatedOnboarding, CancellationToken cancellationToken = default)
    {
        // Detaches everything tracked on this context so the incoming instance, such as one
        // returned untracked by GetFirst, can be attached without a key conflict.
        _infrastructureDbContext.ChangeTracker.Clear();
        _infrastructureDbContext.Onboarding.Update(updatedOnboarding);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <inheritdoc />
    public async Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default)
    {
        // There is no check for existing rows. Calling Add twice leaves two rows, and GetFirst
        // then returns the one with the higher Id.
        _infrastructureDbContext.Onboarding.Add(onboarding);
        return await _infrastructureDbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
