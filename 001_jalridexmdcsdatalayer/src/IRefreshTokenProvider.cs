using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

/// <summary>
/// Refresh tokens of signed-in users, one document per session.
/// </summary>
public interface IRefreshTokenProvider
{
    Task<bool> Add(AuthToken refreshToken, CancellationToken cancellationToken = default);
    Task<AuthToken> GetByTokenString(string tokenString, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, UpdateDefinition<AuthToken> updateDefinition, CancellationToken cancellationToken = default);
    /// <summary>
    /// Ends every session of the user at once.
    /// </summary>
    Task<DbDeleteResult> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default);
}
