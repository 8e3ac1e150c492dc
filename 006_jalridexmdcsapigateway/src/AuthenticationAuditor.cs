/*
 * Writes login and logout events to the authentication log, but only for results marked Success,
 * so failed attempts leave no entry. The user written comes from the result itself, not from a
 * current user.
 */
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.api.gateway;

internal sealed class AuthenticationAuditor : IAuthenticationAuditor
{
    private readonly IAuthenticationLogService _authenticationAuditLogService;

    internal AuthenticationAuditor(IAuthenticationLogService authenticationAuditLogService)
    {
        _authenticationAuditLogService = authenticationAuditLogService ?? throw new ArgumentNullException(nameof(authenticationAuditLogService));
    }

    public async Task LogLoginUser(AuthenticateUserDto resultAuthenticateUserDto, CancellationToken cancellationToken = default)
    {
        // A cancelled token throws OperationCanceledException before the result is checked, so
        // nothing is logged.
        cancellationToken.ThrowIfCancellationRequested();
            
        if (resultAuthenticateUserDto.Result == AuthenticateUserDto.ResultType.Success)
        {
            // Only the result's User is sent, converted with ToLogDto; its other fields are not
            // logged.
            await _authenticationAuditLogService.LogLoginEvent(resultAuthenticateUserDto.User.ToLogDto(), cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task LogLogoutUser(LogoutUserDto resultLogoutUserDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
            
        if (resultLogoutUserDto.Result == LogoutUserDto.ResultType.Success)
        {
            // Same rule as login: only a successful logout produces an entry.
            await _authenticationAuditLogService.LogLogoutEvent(resultLogoutUserDto.User.ToLogDto(), cancellationToken).ConfigureAwait(false);
        }
    }
}
