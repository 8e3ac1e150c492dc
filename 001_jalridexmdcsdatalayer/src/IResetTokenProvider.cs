/*
 * Declares storage for reset tokens, looked up by their secure token string. Deletion works only
 * per user, through DeleteByUserId.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IResetTokenProvider
    {
        Task<ResetToken> GetBySecureToken(string secureToken, CancellationToken cancellationToken = default);
        Task<bool> Create(ResetToken resetToken, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteByUserId(string userId, CancellationToken cancellationToken = default);
    }
}
