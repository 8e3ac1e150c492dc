namespace jalridex.mdss.database.common;

public interface IOnboardingRepository
{
    /// <summary>The row with the highest Id, untracked; null when there is none.</summary>
    Task<Onboarding?> GetFirst(CancellationToken cancellationToken = default);
    Task<bool> Update(Onboarding updatedOnboarding, CancellationToken cancellationToken = default);
    Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default);
}
