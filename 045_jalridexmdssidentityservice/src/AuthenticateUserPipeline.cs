/*
 * Logs in a local user by username or email plus password, and issues a refresh token and a JWT
 * access token. Handle looks the user up through the mediator, then GetErrors applies its gates in
 * order: unknown user, temporarily disabled account, wrong password, and a role of None. A wrong
 * password, or any attempt on a disabled account, lengthens the login delay. Once the gates pass,
 * the single-user-session setting may delete existing refresh tokens before the new one is stored.
 * The delay is reset only after both tokens exist.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service
{
    internal class AuthenticateUserPipeline : IAuthenticateUserPipeline
    {
        private readonly IAuthTokenHelper _authTokenHelper;
        private readonly ILoginDelayHandler _loginDelayHandler;
        private readonly IValidateUserHelper _validateUserHelper;
        private readonly IRefreshTokenRepository _refreshTokenRepository;
        private readonly ISettingsRepository _settingsRepository;
        private readonly IAbacRepository _AbacRepository;
        private readonly IMediator _mediator;
        public AuthenticateUserPipeline(IAuthTokenHelper authTokenHelper, ILoginDelayHandler loginDelayHandler,
            IValidateUserHelper validateUserHelper, IRefreshTokenRepository refreshTokenRepository, ISettingsRepository settingsRepository,
            IAbacRepository AbacRepository, IMediator mediator)
        {
            _authTokenHelper = authTokenHelper;
            _loginDelayHandler = loginDelayHandler;
            _validateUserHelper = validateUserHelper;
            _refreshTokenRepository = refreshTokenRepository;
            _settingsRepository = settingsRepository;
            _AbacRepository = AbacRepository;
            _mediator = mediator;
        }

        public async Task<AuthenticateUserPipelineResponse> Handle(AuthenticateUserPipelineRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The typed login name is the query input. A failed or empty lookup is reported by
            // GetErrors with the same message as a wrong password.
            var userQueryRequest = new GetUserQueryRequest { Input = request.UserName, QueryToCall = QueryToCall.GetLocalByUsernameOrEmail };
            GetUserQueryResponse userQueryResponse = await _mediator.Send(userQueryRequest, cancellationToken);

            AuthenticateUserPipelineResponse? errorResponse = await GetErrors(userQueryResponse, request, cancellationToken);
            if (errorResponse != null)
            {
                return errorResponse;
            }

            // With single-user-session on, all of the user's stored refresh tokens are deleted
            // before the new one is added, so earlier sessions can no longer refresh.
            bool singleUserSession = await _settingsRepository.GetSingleUserSession(cancellationToken);
            if (singleUserSession)
            {
                await _refreshTokenRepository.DeleteAllByUserId(userQueryResponse.User!.Id, cancellationToken);
            }

            var newRefreshToken = _authTokenHelper.GenerateRefreshToken(userQueryResponse.User!.Id);
            bool addRefreshTokenSuccess = await _refreshTokenRepository.Add(newRefreshToken, cancellationToken);

            // If storing the token fails, no access token is produced and the login delay is left
            // as it was.
            if (addRefreshTokenSuccess == false)
            {
                return new AuthenticateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                    ResponseMessage = "An error occurred"
                };
            }
            var userRoles = await _AbacRepository.GetUserRoles(userQueryResponse.User.Id, cancellationToken);
            UserDto userDto = userQueryResponse.User!.ToDto(userRoles);

            JwtToken newJwtToken = _authTokenHelper.GenerateJwtAccessToken(userDto, newRefreshToken, "99", "", "", userQueryResponse.User!.TenantId);

            // Runs last so the delay is cleared only after a complete successful login.
            await _loginDelayHandler.ResetLoginDelayTime(userQueryResponse.User!, cancellationToken);

            return CreateSuccessfulResponse(userDto, newJwtToken, newRefreshToken);
        }

        /// <summary>
        /// Copies the profile fields from the DTO and both tokens with their expiry times; User
        /// holds the same data as one object.
        /// </summary>
        private static AuthenticateUserPipelineResponse CreateSuccessfulResponse(UserDto user, JwtToken newJwtToken, AuthToken newRefreshToken)
        {
            return new AuthenticateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
                FullName = user.FullName,
                Email = user.Email,
                AccessToken = newJwtToken.Token,
                AccessTokenExpiryTime = newJwtToken.ExpirationTime,
                RefreshToken = newRefreshToken.TokenString,
                RefreshTokenExpiryTime = newRefreshToken.Expires,
                Role = user.Role,
                UserName = user.UserName,
                UserId = user.Id,
                User = user
            };
        }

        private static AuthenticateUserPipelineResponse GetWaitTimeToTryAgain(Dictionary<string, string> waitTimeDict)
        {
            return new AuthenticateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AUTHENTICATE_FAILED_TRY_AGAIN",
                ResponseMessage = "Your account has been disabled because of too many failed login attempts. Please try again",
                ResponseMessageParams = waitTimeDict
            };
        }

        /// <summary>
        /// Returns the first failing gate's response, or null when login may proceed. Unknown user
        /// and wrong password share one key and message, so the reply does not reveal which was
        /// wrong. The disabled check comes before the password check, so while disabled even a
        /// correct password is refused and still extends the delay. Role None is checked only after
        /// the password matches.
        /// </summary>
        private async Task<AuthenticateUserPipelineResponse?> GetErrors(GetUserQueryResponse userQueryResponse, AuthenticateUserPipelineRequest request, CancellationToken cancellationToken)
        {
            if (userQueryResponse.Result != HandlerResponse.ResultType.Success || userQueryResponse.User == null)
            {
                return new AuthenticateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD",
                    ResponseMessage = "Authentication failed. Username or password is invalid"
                };
            }

            if (_loginDelayHandler.IsAccountTemporarilyDisabled(userQueryResponse.User!))
            {
                await _loginDelayHandler.IncreaseLoginDelayTime(userQueryResponse.User!, cancellationToken);
                Dictionary<string, string> waitTimeDict = _loginDelayHandler.GetWaitTime(userQueryResponse.User!);
                return GetWaitTimeToTryAgain(waitTimeDict);
            }

            if (_validateUserHelper.DoesPasswordHashMatch(userQueryResponse.User!, request.Password) == false)
            {
                await _loginDelayHandler.IncreaseLoginDelayTime(userQueryResponse.User!, cancellationToken);
                return new AuthenticateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD",
                    ResponseMessage = "Authentication failed. Username or password is invalid"
                };
            }

            if (userQueryResponse.User!.Role == UserRole.None)
            {
                return new AuthenticateUserPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_AUTHENTICATE_FAILED_ACCOUNT_IS_NOT_ACTIVATED",
                    ResponseMessage = "Failed to authenticate because your account is not activated. Please contact your administrator to activate your account."
                };
            }
            return null;
        }
    }
}
