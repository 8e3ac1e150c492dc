/*
 * Stores password reset tokens: create one, find one by secure token, or delete a user's tokens.
 * The lookup's result type is not nullable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

internal interface IResetTokenRepository
{
    Task<ResetToken> GetBySecureToken(string secureToken, CancellationToken cancellationToken = default);
    Task<bool> Create(ResetToken token, CancellationToken cancellationToken = default);
    Task<bool> DeleteByUserId(string userId, CancellationToken cancellationToken = default);
}
