/*
 * Reads and writes the retention settings as one record in the "retention" collection: GetFirst
 * fetches it, and Upsert saves it with an empty filter.
 */
using jalridex.mdcs.models;
using MongoDB.Driver;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer;

public sealed class RetentionProvider : IRetentionProvider
{
    private readonly IDatabase _database;

    public RetentionProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<RetentionConfig> GetFirst(CancellationToken cancellationToken = default)
    {
        return _database.GetFirst<RetentionConfig>(
            "retention",
            cancellationToken
        );
    }

    public Task<bool> Upsert(RetentionConfig updatedRetentionConfig, CancellationToken cancellationToken = default)
    {
        // The empty filter sets no condition on any field, so no id or key from
        // updatedRetentionConfig is used to pick the target document.
        return _database.UpsertOne(
            FilterDefinition<RetentionConfig>.Empty,
            updatedRetentionConfig,
            "retention",
            cancellationToken
        );
    }
}
