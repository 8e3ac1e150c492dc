/*
 * Declares checks for whether a local user name or email is taken, whether a password is common,
 * whether a hash or confirmation matches a password, and whether a secure token is valid; the two
 * match checks are synchronous.
 */
namespace jalridex.mdss.identity.service;

internal interface IValidateUserHelper
{
    Task<bool> IsLocalUserNameUsed(User user, CancellationToken cancellationToken);

    Task<bool> IsLocalEmailUsed(string email, CancellationToken cancellationToken);

    Task<bool> IsPasswordCommon(string password, CancellationToken cancellationToken = default);

    bool DoesPasswordHashMatch(User user, string password);

    bool DoesPasswordsMatch(string password, string passwordConfirmation);

    Task<bool> IsSecureTokenValid(string secureToken, CancellationToken cancellationToken = default);
}
