/*
 * Builds user commands from one factory and implements two of them: refreshing a token pair and
 * logging out. The factory holds the shared providers and helpers and wires each command with what
 * it needs, creating a new ValidateUserHelper for each use. Refresh reads the user from the old
 * access token's claims and checks that the presented refresh token belongs to that user and has
 * not expired. It then stores a new refresh token and expires the old one before issuing a new
 * access token. Logout finds the refresh token carried encrypted inside the access token and
 * expires it.
 */
using System.Security.Claims;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public interface IRefreshUserTokenCommand : ICommand<RefreshUserTokenDto>
    {
    }

    public interface ILogoutUserCommand : ICommand<LogoutUserDto>
    {
    }

    /// <summary>
    /// Every dependency is null-checked here, while most of the commands it creates do not check
    /// theirs. Building commands through this factory therefore gives them non-null services.
    /// </summary>
    internal sealed class UserCommandFactory : IUserCommandFactory
    {
        private readonly IUserProvider _userProvider;
        private readonly IRefreshTokenProvider _refreshTokenProvider;
        private readonly IAuthTokenHelper _authTokenHelper;
        private readonly ILoginDelayHandler _loginDelayHandler;
        private readonly INewUserRequestHelper _newUserRequestHelper;
        private readonly IUserQueryFactory _userQueryFactory;
        private readonly IManagedAesFactory _managedAesFactory;

        public UserCommandFactory(IUserProvider userProvider, IRefreshTokenProvider refreshTokenProvider, IAuthTokenHelper authTokenHelper,
            ILoginDelayHandler loginDelayHandler, INewUserRequestHelper newUserRequestHelper, IUserQueryFactory userQueryFactory,
            IManagedAesFactory managedAesFactory)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _refreshTokenProvider = refreshTokenProvider ?? throw new ArgumentNullException(nameof(refreshTokenProvider));
            _authTokenHelper = authTokenHelper ?? throw new ArgumentNullException(nameof(authTokenHelper));
            _loginDelayHandler = loginDelayHandler ?? throw new ArgumentNullException(nameof(loginDelayHandler));
            _newUserRequestHelper = newUserRequestHelper ?? throw new ArgumentNullException(nameof(newUserRequestHelper));
            _userQueryFactory = userQueryFactory ?? throw new ArgumentNullException(nameof(userQueryFactory));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        /// <summary>
        /// A property, not a field: every read creates a new helper, so register, create and
        /// authenticate each get their own instance.
        /// </summary>
        private IValidateUserHelper ValidateUserHelper => new ValidateUserHelper(_userProvider, _loginDelayHandler);

        /// <summary>
        /// Register and create both wrap an AddUserCommand built with the same parameters they
        /// receive.
        /// </summary>
        public IRegisterUserCommand RegisterUserCommand(RegisterUserParameters registerUserParameters) =>
            new RegisterUserCommand(registerUserParameters, _newUserRequestHelper, new AddUserCommand(registerUserParameters, _userProvider, ValidateUserHelper));

        public ICreateUserCommand CreateUserCommand(CreateUserParameters createUserParameters) =>
            new CreateUserCommand(createUserParameters, _userProvider, new AddUserCommand(createUserParameters, _userProvider, ValidateUserHelper));

        public IUpdateUserRoleCommand UpdateUserRoleCommand(string currentUserId, UpdateUserRoleParameters updateUserRoleParameters) =>
            new UpdateUserRoleCommand(currentUserId, _userProvider, updateUserRoleParameters, _newUserRequestHelper);

        public IAuthenticateUserCommand AuthenticateUserCommand(AuthenticateUserParameters authenticateUserParameters) =>
            new AuthenticateUserCommand(_userQueryFactory, _refreshTokenProvider, authenticateUserParameters, _authTokenHelper, _loginDelayHandler, ValidateUserHelper);

        public IRefreshUserTokenCommand RefreshUserTokenCommand(RefreshUserTokenParameters refreshUserTokenParameters) =>
            new RefreshUserTokenCommand(refreshUserTokenParameters, _userProvider, _refreshTokenProvider, _authTokenHelper);

        public ILogoutUserCommand LogoutUserCommand(string accessToken) =>
            new LogoutUserCommand(accessToken, _userProvider, _refreshTokenProvider, _authTokenHelper, _managedAesFactory);
    }

    /// <summary>
    /// Swaps a valid refresh token (and the access token it belongs to, expired or not) for a new pair.
    /// </summary>
    internal sealed class RefreshUserTokenCommand : IRefreshUserTokenCommand
    {
        private readonly RefreshUserTokenParameters _parameters;
        private readonly IUserProvider _userProvider;
        private readonly IRefreshTokenProvider _refreshTokenProvider;
        private readonly IAuthTokenHelper _authTokenHelper;

        /// <summary>
        /// Only the parameters are null-checked. The services come from the factory, which checked
        /// them.
        /// </summary>
        public RefreshUserTokenCommand(RefreshUserTokenParameters parameters, IUserProvider userProvider,
            IRefreshTokenProvider refreshTokenProvider, IAuthTokenHelper authTokenHelper)
        {
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            _userProvider = userProvider;
            _refreshTokenProvider = refreshTokenProvider;
            _authTokenHelper = authTokenHelper;
        }

        public async Task<RefreshUserTokenDto> Execute(CancellationToken cancellationToken = default)
        {
            // A null principal fails as JwtNotValid before any lookup.
            var principal = _authTokenHelper.GetPrincipalFromAccessToken(_parameters.AccessToken);
            if (principal == null)
            {
                return Failed(RefreshUserTokenDto.ResultType.JwtNotValid, "REST_API_MSG_REFRESH_TOKEN_FAILED_JWT_NOT_VALID", "The access token is not valid");
            }

            // The user id comes from the NameIdentifier claim and must equal the refresh token's
            // UserId. A token that belongs to another user is reported as NotFound, the same as an
            // unknown token.
            var userId = principal.FindFirstValue(ClaimTypes.NameIdentifier);
            var refreshToken = await _refreshTokenProvider.GetByTokenString(_parameters.RefreshToken, cancellationToken).ConfigureAwait(false);
            if (refreshToken == null || refreshToken.UserId != userId)
            {
                return Failed(RefreshUserTokenDto.ResultType.NotFound, "REST_API_MSG_REFRESH_TOKEN_NOT_FOUND", "The refresh token could not be found");
            }

            // An expired refresh token is refused even though it is still stored.
            if (_authTokenHelper.IsAuthTokenExpired(refreshToken))
            {
                return Failed(RefreshUserTokenDto.ResultType.Expired, "REST_API_MSG_REFRESH_TOKEN_EXPIRED", "The refresh token has expired");
            }

            // The user is looked up only after the token checks. A user who no longer exists but
            // still has a live token fails here with its own key.
            var user = await _userProvider.GetById(userId, cancellationToken).ConfigureAwait(false);
            if (user == null)
            {
                return Failed(RefreshUserTokenDto.ResultType.NotFound, "REST_API_MSG_REFRESH_TOKEN_USER_NOT_FOUND", "The user could not be found");
            }

            // The new token is stored before the old one is expired. If storing fails, the old
            // token is left untouched and still valid.
            var newRefreshToken = _authTokenHelper.GenerateRefreshToken(user.Id);
            if (!await _refreshTokenProvider.Add(newRefreshToken, cancellationToken).ConfigureAwait(false))
            {
                return Failed(RefreshUserTokenDto.ResultType.Failed, RestResponse.Error.ResponseKey, RestResponse.Error.ResponseMessage);
            }

            // Expiring means setting the old token's expiration time to now, so it fails the
            // expiry check on its next use. The result of this update is not checked.
            await _refreshTokenProvider.Update(refreshToken.Id, AuthTokenUpdateDefinitions.ExpirationTime(DateTime.UtcNow), cancellationToken).ConfigureAwait(false);
            // The access token is generated from the user and the new refresh token, so it is
            // paired with that token rather than the old one.
            var jwt = _authTokenHelper.GenerateJwtAccessToken(user, newRefreshToken);

            return new RefreshUserTokenDto
            {
                Result = RefreshUserTokenDto.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                AccessToken = jwt.Token,
                AccessTokenExpiryTime = jwt.ExpirationTime,
                RefreshToken = newRefreshToken.TokenString,
                RefreshTokenExpiryTime = newRefreshToken.Expires
            };
        }

        /// <summary>
        /// Failure responses carry no tokens or expiry times.
        /// </summary>
        private static RefreshUserTokenDto Failed(RefreshUserTokenDto.ResultType result, string key, string message) =>
            new() { Result = result, ResponseKey = key, ResponseMessage = message };
    }

    /// <summary>
    /// Ends the session of the access token by expiring the refresh token it carries.
    /// </summary>
    internal sealed class LogoutUserCommand : ILogoutUserCommand
    {
        private readonly string _accessToken;
        private readonly IUserProvider _userProvider;
        private readonly IRefreshTokenProvider _refreshTokenProvider;
        private readonly IAuthTokenHelper _authTokenHelper;
        private readonly IManagedAesFactory _managedAesFactory;

        public LogoutUserCommand(string accessToken, IUserProvider userProvider, IRefreshTokenProvider refreshTokenProvider,
            IAuthTokenHelper authTokenHelper, IManagedAesFactory managedAesFactory)
        {
            _accessToken = accessToken;
            _userProvider = userProvider;
            _refreshTokenProvider = refreshTokenProvider;
            _authTokenHelper = authTokenHelper;
            _managedAesFactory = managedAesFactory;
        }

        public async Task<LogoutUserDto> Execute(CancellationToken cancellationToken = default)
        {
            // An invalid token and an unknown user both give UserNotFound. The user lookup is
            // skipped when no principal is found.
            var principal = _authTokenHelper.GetPrincipalFromAccessToken(_accessToken);
            var user = principal == null ? null
                : await _userProvider.GetById(principal.FindFirstValue(ClaimTypes.NameIdentifier), cancellationToken).ConfigureAwait(false);
            if (user == null)
            {
                return new LogoutUserDto
                {
                    Result = LogoutUserDto.ResultType.UserNotFound,
                    ResponseKey = "REST_API_MSG_LOGOUT_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "The user could not be found"
                };
            }

            // The UserData claim is base64 text that is decrypted to UTF-8 with an instance from
            // the managed AES factory. The result is the refresh token string used to find the
            // stored token.
            var tokenString = _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(principal.FindFirstValue(ClaimTypes.UserData));
            var refreshToken = await _refreshTokenProvider.GetByTokenString(tokenString, cancellationToken).ConfigureAwait(false);
            // A missing refresh token is not an error: logout still succeeds, and there is simply
            // nothing to expire.
            if (refreshToken != null)
            {
                await _refreshTokenProvider.Update(refreshToken.Id, AuthTokenUpdateDefinitions.ExpirationTime(DateTime.UtcNow), cancellationToken).ConfigureAwait(false);
            }

            // Success returns the user found through the access token's claims.
            return new LogoutUserDto
            {
                Result = LogoutUserDto.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                User = user
            };
        }
    }
}
