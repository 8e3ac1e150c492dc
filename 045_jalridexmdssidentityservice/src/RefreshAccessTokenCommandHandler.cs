/*
 * Exchanges a refresh token and its access token for a new access token. The refresh token is
 * looked up through the mediator, and the access token is then authenticated through
 * AuthenticateJwtCommandRequest, whose decrypted refresh token must equal the presented one. Any
 * failure or mismatch deletes the stored refresh token. On success the refresh token's expiry
 * moves to now plus TokenExpiryHours, and the user is reloaded from the access token. A new access
 * token is then generated around the same refresh token, carrying over the old token's provider
 * and SSO claims.
 */
using System.Security.Claims;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.singlesignon;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class RefreshAccessTokenCommandHandler : IRequestHandler<RefreshAccessTokenCommandRequest, RefreshAccessTokenCommandResponse>
{
    private IAuthTokenHelper _authTokenHelper;
    private IRefreshTokenRepository _refreshTokenRepository;
    private IMediator _mediator;
    private readonly IUserRepository _userRepository;

    public RefreshAccessTokenCommandHandler(
        IAuthTokenHelper authTokenHelper,
        IUserRepository userRepository,
        IRefreshTokenRepository refreshTokenRepository,
        IMediator mediator)
    {
        _authTokenHelper = authTokenHelper;
        _refreshTokenRepository = refreshTokenRepository;
        _mediator = mediator;
        _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
    }

    public async Task<RefreshAccessTokenCommandResponse> Handle(RefreshAccessTokenCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var getRefreshTokenQueryResponse = await _mediator.Send(new GetRefreshTokenQueryRequest
        {
            Input = request.RefreshToken,
            QueryToCall = RefreshTokensQueryType.ByTokenString
        }, cancellationToken);

        // An error result and a token without an Id both end as not found; past this check,
        // RefreshToken is non-null.
        if (getRefreshTokenQueryResponse.Result != HandlerResponse.ResultType.Success || getRefreshTokenQueryResponse.RefreshToken?.Id == null)
        {
            return new RefreshAccessTokenCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_NOT_FOUND",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // ShouldExtendSession stays false, so the inner handler neither checks the SSO session nor
        // writes the expiry; the write happens below.
        var tokenUser = await _mediator.Send(new AuthenticateJwtCommandRequest { JwtToken = request.AccessToken }, cancellationToken);

        if (tokenUser.Result != HandlerResponse.ResultType.Success || tokenUser.User == null
            || tokenUser.RefreshToken != getRefreshTokenQueryResponse.RefreshToken.TokenString)
        {
            // A failed access-token check, or an access token of another session than the
            // refresh token, revokes the refresh token, so the session cannot be retried with it.
            var deleteRefreshTokenQueryResponse = await _mediator.Send(new DeleteRefreshTokenCommandRequest
            {
                Input = getRefreshTokenQueryResponse.RefreshToken.Id,
                QueryToCall = DeleteRefreshTokenQueryType.ById
            }, cancellationToken);

            // A failed delete is only logged, and the caller gets the same error either way.
            if (deleteRefreshTokenQueryResponse.Result != HandlerResponse.ResultType.Success)
            {
                Log.Error("Unable to delete refresh token, ({Message})", deleteRefreshTokenQueryResponse.ResponseMessage);
            }

            return new RefreshAccessTokenCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Computed once so that the value written and the value reported are the same. A failed
        // update below is only logged, and the refresh still succeeds.
        var newRefreshTokenExpirationTime = DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours);

        var updateResult = await _refreshTokenRepository.Update(
            getRefreshTokenQueryResponse.RefreshToken.Id,
            AuthTokenUpdateDefinitions.ExpirationTime(newRefreshTokenExpirationTime),
            cancellationToken
        );

        if (!updateResult)
        {
            Log.Error("Unable to update refresh token, ({Message})", "Failed to update refresh token");
        }

        // Validates the access token a second time to load the full User, because the inner
        // response carries only an AuthenticatedUserDto and token generation needs ToDto and
        // TenantId.
        var user = await GetTokenUser(request, cancellationToken);
        if (user == null)
        {
            return new RefreshAccessTokenCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID",
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again"
            };
        }

        // Reissues with the presented token's AuthProvider ("99" for local users) and SSO fields,
        // so later authentications of an SSO user's token still check the provider session.
        JwtToken newAuthToken = _authTokenHelper.GenerateJwtAccessToken(
            user.ToDto(),
            getRefreshTokenQueryResponse.RefreshToken.ToEntity(),
            tokenUser.Claims.FirstOrDefault(c => c.Type == AuthenticationConstants.ClaimAuthProvider)?.Value ?? "99",
            tokenUser.Claims.FirstOrDefault(c => c.Type == AuthenticationConstants.ClaimAuthType)?.Value ?? "",
            tokenUser.Claims.FirstOrDefault(c => c.Type == AuthenticationConstants.ClaimSsoSessionId)?.Value ?? "",
            user.TenantId
        );

        return new RefreshAccessTokenCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            AccessToken = newAuthToken.Token,
            AccessTokenExpiryTime = newAuthToken.ExpirationTime,
            RefreshToken = getRefreshTokenQueryResponse.RefreshToken.TokenString,
            RefreshTokenExpiryTime = newRefreshTokenExpirationTime
        };
    }

     /// <summary>
     /// Returns null, not an error, for an invalid or unauthenticated token, a missing subject
     /// claim or an unknown user; cancellation during validation still propagates.
     /// </summary>
     public async Task<User?> GetTokenUser(RefreshAccessTokenCommandRequest request, CancellationToken cancellationToken)
     {
         ClaimsPrincipal claimsPrincipal;
         try 
         {
             claimsPrincipal = _authTokenHelper.ValidateToken(request.AccessToken);
         }
         catch (Exception ex) when (ex is not OperationCanceledException)
         {
             Log.Error(ex, "Error validating JWT token while refreshing it.");
             return null;
         }

         if (claimsPrincipal?.Identity?.IsAuthenticated != true)
         {
             return null;
         }

         var userId = PrincipalExtensions.FindFirstValue(claimsPrincipal, ClaimTypes.NameIdentifier);
         if (string.IsNullOrEmpty(userId))
         {
             return null;
         }

         var user = await _userRepository.GetById(userId, cancellationToken);

         return user;
     }
}
