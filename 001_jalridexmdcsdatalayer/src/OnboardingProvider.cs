/*
 * Keeps the onboarding state as a single record in the "onboarding" collection: Get reads the
 * first document, and Upsert writes it back using an empty filter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

internal sealed class OnboardingProvider : IOnboardingProvider
{
    private readonly IDatabase _database;

    public OnboardingProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<Onboarding> Get(CancellationToken cancellationToken = default)
    {
        return _database.GetFirst<Onboarding>(
            "onboarding",
            cancellationToken
        );
    }

    public Task<bool> Upsert(Onboarding updatedOnboarding, CancellationToken cancellationToken = default)
    {
        // The empty filter sets no condition on any field, so the target is not chosen by an id
        // taken from updatedOnboarding.
        return _database.UpsertOne<Onboarding>(
            MongoDB.Driver.Builders<Onboarding>.Filter.Empty,
            updatedOnboarding,
            "onboarding",
            cancellationToken
        );
    }
}
