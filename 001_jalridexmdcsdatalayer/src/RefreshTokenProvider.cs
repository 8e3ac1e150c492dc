/*
 * Stores and looks up session tokens in the token collection through IDatabase. Tokens are
 * inserted whole, found by their token string, updated by id, and removed in bulk for one user.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

internal sealed class RefreshTokenProvider : IRefreshTokenProvider
{
    private readonly IDatabase _database;

    public RefreshTokenProvider(IDatabase database)
    {
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<bool> Add(AuthToken refreshToken, CancellationToken cancellationToken = default)
        => _database.InsertOne(refreshToken, CollectionName.TokenCollection, cancellationToken);

    /// <summary>
    /// Returns null/default when no token has that string.
    /// </summary>
    public Task<AuthToken> GetByTokenString(string tokenString, CancellationToken cancellationToken = default)
        => _database.GetOneByFilter(Builders<AuthToken>.Filter.Eq(o => o.TokenString, tokenString), CollectionName.TokenCollection, null, cancellationToken);

    public Task<bool> Update(string id, UpdateDefinition<AuthToken> updateDefinition, CancellationToken cancellationToken = default)
        => _database.UpdateOne(id, updateDefinition, CollectionName.TokenCollection, cancellationToken);

    /// <summary>
    /// Removes every token of the user; the result's count says how many were deleted.
    /// </summary>
    public Task<DbDeleteResult> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default)
        => _database.DeleteAll(Builders<AuthToken>.Filter.Eq(o => o.UserId, userId), CollectionName.TokenCollection, cancellationToken);
}
