/*
 * Turns SSO authentication results into audit entries. The factory gives each new auditor the
 * shared log service, and the auditor passes on only successful logins and logouts.
 */
namespace jalridex.mdss.identity.service;

public sealed class AuditorFactory(IAuthenticationLogService authenticationLogService) : IAuditorFactory
{
    public IAuthenticationAuditor CreateAuthenticationAuditor() => new AuthenticationAuditor(authenticationLogService);
}

/// <summary>Writes the audit log of SSO logins and logouts; failed attempts are not logged here.</summary>
internal sealed class AuthenticationAuditor(IAuthenticationLogService authenticationLogService) : IAuthenticationAuditor
{
    public async Task LogLoginUser(AuthenticateSsoUserDto resultAuthenticateUserDto, CancellationToken cancellationToken = default)
    {
        if (resultAuthenticateUserDto.Result != RestResponse.ResultType.Success)
            return;
        // Missing name and email fields become empty strings in the logged user, and Id is passed
        // through unchanged. Role is the deprecated single role, read with the obsolete warning
        // suppressed.
        await authenticationLogService.LogLoginEvent(new UserDto
        {
            Id = resultAuthenticateUserDto.UserId,
            UserName = resultAuthenticateUserDto.UserName ?? string.Empty,
            FullName = resultAuthenticateUserDto.FullName ?? string.Empty,
            Email = resultAuthenticateUserDto.Email ?? string.Empty,
#pragma warning disable CS0618
            Role = resultAuthenticateUserDto.Role
#pragma warning restore CS0618
        }, cancellationToken);
    }

    public async Task LogLogoutUser(LogoutSsoUserDto resultLogoutUserDto, CancellationToken cancellationToken = default)
    {
        // A successful logout that carries no User object is also skipped, since there is no user
        // to log against.
        if (resultLogoutUserDto.Result == RestResponse.ResultType.Success && resultLogoutUserDto.User is not null)
            await authenticationLogService.LogLogoutEvent(resultLogoutUserDto.User, cancellationToken);
    }
}
