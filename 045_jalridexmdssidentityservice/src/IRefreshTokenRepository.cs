/*
 * Declares asynchronous storage operations for refresh tokens, looked up by token string and
 * deleted by id, by user, by expiry or by session. Updates take an EF Core SetPropertyCalls
 * expression that names the columns to set.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Repository interface for refresh token database operations
/// </summary>
internal interface IRefreshTokenRepository
{
    Task<AuthToken?> GetByTokenString(string tokenString, CancellationToken cancellationToken = default);
    Task<IEnumerable<AuthToken>> GetAll(CancellationToken cancellationToken = default);
    /// <summary>
    /// Reads only the expired tokens of one user.
    /// </summary>
    Task<IEnumerable<AuthToken>> GetAllExpiredByUserId(string userId, CancellationToken cancellationToken = default);
    Task<bool> Add(AuthToken token, CancellationToken cancellationToken = default);
    Task<bool> Update(string id, Expression<Func<SetPropertyCalls<AuthToken>, SetPropertyCalls<AuthToken>>> updateDefinition, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
    Task<bool> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by the decrypted current refresh token rather than by id.
    /// </summary>
    Task<bool> DeleteMultipleSessionsExceptCurrentUser(string decryptedCurrentRefreshToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// The WithCount variants return a tuple of the success flag and the number of rows removed,
    /// for callers that need the number.
    /// </summary>
    Task<(bool success, int deletedCount)> DeleteAllByUserIdWithCount(string userId, CancellationToken cancellationToken = default);
    Task<bool> DeleteAllExpiredTokens(CancellationToken cancellationToken = default);
    Task<(bool success, int deletedCount)> DeleteAllExpiredTokensWithCount(CancellationToken cancellationToken = default);
}
