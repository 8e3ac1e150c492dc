/*
 * Logs a user in by user name or email and, on success, issues a stored refresh token and a JWT
 * access token. The user is looked up through a query from the query factory and must then pass a
 * lockout check, a password check and an activation check, in that order. The first check that
 * fails returns an AuthenticateUserDto saying why. The refresh token is generated and saved before
 * the access token is built from it. The login delay handler is reset only after both tokens
 * exist.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway;

internal sealed class AuthenticateUserCommand : IAuthenticateUserCommand
{
    private readonly IRefreshTokenProvider _tokenProvider;
    private readonly AuthenticateUserParameters _authenticateUserParameters;
    private readonly IAuthTokenHelper _authTokenHelper;
    private readonly ILoginDelayHandler _loginDelayHandler;
    private readonly IValidateUserHelper _validateUserHelper;
    private readonly IUserQueryFactory _userQueryFactory;

    public AuthenticateUserCommand(IUserQueryFactory       userQueryFactory,
                                   IRefreshTokenProvider   tokenProvider,
                                   AuthenticateUserParameters authenticateUserParameters,
                                   IAuthTokenHelper        authTokenHelper,
                                   ILoginDelayHandler      loginDelayHandler,
                                   IValidateUserHelper     validateUserHelper)
    {
        _userQueryFactory           = userQueryFactory           ?? throw new ArgumentNullException(nameof(userQueryFactory));
        _tokenProvider            = tokenProvider            ?? throw new ArgumentNullException(nameof(tokenProvider));
        _authenticateUserParameters = authenticateUserParameters ?? throw new ArgumentNullException(nameof(authenticateUserParameters));
        _authTokenHelper          = authTokenHelper          ?? throw new ArgumentNullException(nameof(authTokenHelper));
        _loginDelayHandler        = loginDelayHandler        ?? throw new ArgumentNullException(nameof(loginDelayHandler));
        _validateUserHelper       = validateUserHelper       ?? throw new ArgumentNullException(nameof(validateUserHelper));
    }

    public async Task<AuthenticateUserDto> Execute(CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The single UserName parameter is matched as either a user name or an email, so a login
        // may use either.
        User? user = await _userQueryFactory.CreateGetUserQuery()
                                                  .GetUserByUsernameOrEmailQuery(_authenticateUserParameters.UserName, cancellationToken)
                                                  .ConfigureAwait(false);
        // An unknown user gets exactly the same result, key and message as a wrong password below,
        // so the response does not reveal which of the two was wrong.
        if (user == null)
        {
            return new AuthenticateUserDto
            {
                Result          = AuthenticateUserDto.ResultType.FailedInvalidUserNameOrPassword,
                ResponseKey     = "REST_API_MSG_AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD",
                ResponseMessage = "Authentication failed. Username or password is invalid"
            };
        }

        // The lockout check comes before the password check. While the account is temporarily
        // disabled, no password is compared, and even a correct one is refused with the wait time.
        if (_loginDelayHandler.IsAccountTemporarilyDisabled(user))
        {
            return GetWaitTimeToTryAgain(_loginDelayHandler.GetWaitTime(user));
        }

        bool doesPasswordHashMatch = await _validateUserHelper.DoesPasswordHashMatch(user, _authenticateUserParameters.Password, cancellationToken).ConfigureAwait(false);
        if (!doesPasswordHashMatch)
        {
            return new AuthenticateUserDto
            {
                Result          = AuthenticateUserDto.ResultType.FailedInvalidUserNameOrPassword,
                ResponseKey     = "REST_API_MSG_AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD",
                ResponseMessage = "Authentication failed. Username or password is invalid"
            };
        }

        // Role None is what AddUserCommand gives every account after the first. This check runs
        // only after the password matched, so only a caller with the right password learns that
        // the account is not activated.
        if (user.Role == UserRole.None)
        {
            return new AuthenticateUserDto
            {
                Result          = AuthenticateUserDto.ResultType.FailedAccountIsNotActivated,
                ResponseKey     = "REST_API_MSG_AUTHENTICATE_FAILED_ACCOUNT_IS_NOT_ACTIVATED",
                ResponseMessage = "Failed to authenticate because your account is not activated. Please contact your administrator to activate your account."
            };
        }

        // The refresh token is tied to the user's id and saved before the JWT is generated,
        // because GenerateJwtAccessToken takes this refresh token as input.
        AuthToken    newRefreshToken = _authTokenHelper.GenerateRefreshToken(user.Id);
        await _tokenProvider.Add(newRefreshToken, cancellationToken).ConfigureAwait(false);

        JwtToken     newJwtToken  = _authTokenHelper.GenerateJwtAccessToken(user, newRefreshToken);
        // The delay state is reset only on this success path; none of the failure returns above
        // reach this call.
        await _loginDelayHandler.ResetLoginDelayTime(user, cancellationToken).ConfigureAwait(false);

        return new AuthenticateUserDto
        {
            FullName              = user.FullName,
            Email                 = user.Email,
            Result                = AuthenticateUserDto.ResultType.Success,
            ResponseKey           = "REST_API_MSG_SUCCESS",
            ResponseMessage       = "Successful request",
            AccessToken           = newJwtToken.Token,
            AccessTokenExpiryTime = newJwtToken.ExpirationTime,
            RefreshToken          = newRefreshToken.TokenString,
            RefreshTokenExpiryTime = newRefreshToken.Expires,
            Role                  = user.Role,
            UserName              = user.UserName,
            User                  = user
        };
    }

    /// <summary>
    /// Builds the lockout response. The dictionary from the delay handler's GetWaitTime goes
    /// through unchanged as ResponseMessageParams, next to the key and message.
    /// </summary>
    private static AuthenticateUserDto GetWaitTimeToTryAgain(Dictionary<string, string> waitTimeDict)
    {
        return new AuthenticateUserDto
        {
            Result                 = AuthenticateUserDto.ResultType.FailedTooManyLoginAttempts,
            ResponseKey            = "REST_API_MSG_AUTHENTICATE_FAILED_TRY_AGAIN",
            ResponseMessage        = "Your account has been disabled because of too many failed login attempts. Please try again",
            ResponseMessageParams  = waitTimeDict
        };
    }
}
