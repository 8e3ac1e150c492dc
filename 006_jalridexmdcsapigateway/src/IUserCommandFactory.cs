/*
 * Declares a factory for user account and session commands: registration, creation, role update,
 * authentication, token refresh and logout.
 */
namespace jalridex.mdcs.api.gateway
{
  public interface IUserCommandFactory
  {
    IRegisterUserCommand RegisterUserCommand(RegisterUserParameters registerUserParameters);

    ICreateUserCommand CreateUserCommand(CreateUserParameters createUserParameters);

    /// <summary>
    /// Besides the parameters, the role update receives the id of the current user.
    /// </summary>
    IUpdateUserRoleCommand UpdateUserRoleCommand(string currentUserId, UpdateUserRoleParameters updateUserRoleParameters);

    IAuthenticateUserCommand AuthenticateUserCommand(AuthenticateUserParameters authenticateUserParameters);

    IRefreshUserTokenCommand RefreshUserTokenCommand(RefreshUserTokenParameters refreshUserTokenParameters);

    /// <summary>
    /// Logout is built from the access token alone.
    /// </summary>
    ILogoutUserCommand LogoutUserCommand(string accessToken);
  }
}
