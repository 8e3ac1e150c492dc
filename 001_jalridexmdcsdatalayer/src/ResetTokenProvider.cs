/*
 * Stores ResetToken records in the "reset_tokens" collection, finds one by an exact SecureToken
 * match and removes every token that belongs to a user.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

internal sealed class ResetTokenProvider : IResetTokenProvider
{
    private readonly IDatabase _database;

    public ResetTokenProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<ResetToken> GetBySecureToken(string secureToken, CancellationToken cancellationToken = default)
    {
        // The filter checks only SecureToken, with no condition on UserId or any other field.
        return _database.GetOneByFilter(MongoDB.Driver.Builders<ResetToken>.Filter.Eq(o => o.SecureToken, secureToken), "reset_tokens", null, cancellationToken);
    }

    public Task<bool> Create(ResetToken resetToken, CancellationToken cancellationToken = default)
    {
        return _database.InsertOne(resetToken, "reset_tokens", cancellationToken);
    }

    public Task<DbDeleteResult> DeleteByUserId(string userId, CancellationToken cancellationToken = default)
    {
        // Filters only on UserId, so one call removes all of that user's tokens; zero matches is a
        // valid outcome reported through DbDeleteResult.
        return _database.DeleteAll<ResetToken>(MongoDB.Driver.Builders<ResetToken>.Filter.Eq(o => o.UserId, userId), "reset_tokens", cancellationToken);
    }
}
