/*
 * Reads the onboarding record and writes it back through an upsert, so no separate create exists.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IOnboardingProvider
    {
        Task<Onboarding> Get(CancellationToken cancellationToken = default);
        Task<bool> Upsert(Onboarding updatedOnboarding, CancellationToken cancellationToken = default);
    }
}
