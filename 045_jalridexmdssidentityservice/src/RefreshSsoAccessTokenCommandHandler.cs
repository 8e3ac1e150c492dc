/*
 * Exchanges a refresh token and the caller's current JWT for a newly signed JWT, but only while
 * the single sign-on provider session behind that JWT is still alive. The handler looks up the
 * refresh token, authenticates the JWT through the mediator and loads its user. It then reads the
 * SSO type, provider and session id from the JWT claims. For OpenID Connect it finds the cached
 * cookie ticket for that session id, checks the provider access token with a UserInfo call,
 * refreshes the provider tokens and writes them back into the ticket store. Only then does it push
 * the refresh token's expiry forward and issue the new JWT, and each failed check returns an error
 * response with its own response key.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using jalridex.mdss.singlesignon;
using MediatR;
using Serilog;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;


namespace jalridex.mdss.identity.service;

// Refresh token has a lifetime defined 
// Every time it is used to refresh access token, its expiry time will be updated
internal class RefreshSsoAccessTokenCommandHandler : IRequestHandler<RefreshSsoAccessTokenCommandRequest, RefreshSsoAccessTokenCommandResponse>
{
    private IAuthTokenHelper _authTokenHelper;
    private IMediator _mediator;
    private IRefreshTokenRepository _refreshTokenRepository;
    /// <summary>
    /// Ticket store reached in two steps: its mapper turns an SSO session id into a ticket key, and
    /// that key is used to retrieve and renew the ticket.
    /// </summary>
    private ISidAwareCacheTicketStore _cacheTicketStore;

    private readonly IOpenIdConnectRequestsFactory _openIdConnectRequestsFactory;
    private readonly IUserRepository _userRepository;
    private readonly ISsoIdpTokenHelper _ssoIdpTokenHelper;

    /// <summary>
    /// Only the last three dependencies are checked for null here; the first four are stored as
    /// given.
    /// </summary>
    public RefreshSsoAccessTokenCommandHandler(IAuthTokenHelper authTokenHelper,
        IMediator mediator, IUserRepository userRepository,
        IRefreshTokenRepository refreshTokenRepository, IOpenIdConnectRequestsFactory openIdConnectRequestsFactory,
        ISidAwareCacheTicketStore sidAwareCacheTicketStore, ISsoIdpTokenHelper ssoIdpTokenHelper)
    {
        _authTokenHelper = authTokenHelper;
        _mediator = mediator;
        _refreshTokenRepository = refreshTokenRepository;
        _cacheTicketStore = sidAwareCacheTicketStore;
        _openIdConnectRequestsFactory = openIdConnectRequestsFactory 
                                        ?? throw new ArgumentNullException(nameof(openIdConnectRequestsFactory));
        _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
        _ssoIdpTokenHelper = ssoIdpTokenHelper ?? throw new ArgumentNullException(nameof(ssoIdpTokenHelper));
    }

    public async Task<RefreshSsoAccessTokenCommandResponse> Handle(RefreshSsoAccessTokenCommandRequest request, CancellationToken cancellationToken)
    {
        // Checked before any lookup, so a request that is already cancelled does no database or
        // provider work.
        cancellationToken.ThrowIfCancellationRequested();

        var refreshTokenDto = await GetRefreshToken(request, cancellationToken);
        // GetRefreshToken already returns null for an unknown token, a failed query or a token
        // without an Id, so this one check covers all three; nothing is deleted on this path
        // because no token was found.
        if (refreshTokenDto?.Id == null)
        {
            return new RefreshSsoAccessTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again",
                ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_NOT_FOUND"
            };
        }

        // The mediator response carries the authentication result, the user, the JWT claims and
        // the refresh token string bound to that JWT.
        var authenticateJwtCommandResponse = await _mediator.Send(
            new AuthenticateJwtCommandRequest() { JwtToken = request.AccessToken }, cancellationToken);

        // The user lookup runs before the authentication result is checked, so the NameIdentifier
        // claim is read even when authentication failed.
        var authenticatedUser = await GetAuthenticatedUserFromJwt(authenticateJwtCommandResponse, cancellationToken);
        // A refresh token is deleted only when the JWT or its user fails or the JWT is of another
        // session; later failures (missing SSO claims, dead provider session, failed update) leave
        // it in place.
        if (authenticateJwtCommandResponse.Result != AuthenticateJwtCommandResponse.ResultType.Success
            || authenticateJwtCommandResponse.User == null || authenticatedUser == null
            || authenticateJwtCommandResponse.RefreshToken != refreshTokenDto.TokenString)
        {
            // Example: a JWT from session A presented with the refresh token of session B fails
            // the string match, and B's token, the one found by the lookup, is deleted.
            return await InvalidateRefreshTokenAndReturnError(refreshTokenDto, cancellationToken);
        }

        // Type and provider come from the claims returned by the mediator, while the session id
        // comes from validating the raw JWT again through the token helper.
        var (ssoType, ssoProvider) = GetSsoTypeAndProvider(authenticateJwtCommandResponse);
        var ssoSessionId = GetSsoSessionId(request);
        // Any one of the three values missing ends the request here, and the refresh token is
        // kept.
        if (!ssoType.HasValue || !ssoProvider.HasValue || string.IsNullOrWhiteSpace(ssoSessionId))
        {
            Log.Debug(
                "Unable to determine SSO type, provider or security token from JWT claims while refreshing SSO access token (type: {Type}, provider: {Provider}, token: {Token}",
                ssoType, ssoProvider, ssoSessionId);
            return new RefreshSsoAccessTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again",
                ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID"
            };
        }

        // Returns true without contacting the provider for any type other than OpenID Connect.
        var isIdpSessionValid = await TryValidateAndExtendIdpSession(ssoType.Value, ssoProvider.Value, ssoSessionId, cancellationToken);
        if (!isIdpSessionValid)
        {
            return new RefreshSsoAccessTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "SSO provider session has expired",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_IDP_SESSION_EXPIRED"
            };
        }

        // The same session id is passed on, so the new JWT stays tied to the provider session that
        // was just checked.
        return await UpdateRefreshTokenAndGetNewAccessToken(authenticatedUser, refreshTokenDto, ssoType.Value, ssoProvider.Value, ssoSessionId, cancellationToken);
    }

    private async Task<AuthTokenDto?> GetRefreshToken(RefreshSsoAccessTokenCommandRequest request, CancellationToken cancellationToken)
    {
        var getRefreshTokenQueryResponse = await _mediator.Send(
            new GetRefreshTokenQueryRequest()
            {
                Input = request.RefreshToken,
                QueryToCall = RefreshTokensQueryType.ByTokenString
            }, cancellationToken);
        // A successful query that returns a token without an Id, and any non-success result, both
        // become null, which Handle treats as an expired session.
        return getRefreshTokenQueryResponse.Result == GetRefreshTokenQueryResponse.ResultType.Success
            ? getRefreshTokenQueryResponse.RefreshToken?.Id != null ? getRefreshTokenQueryResponse.RefreshToken : null
            : (AuthTokenDto?)null;
    }

    private async Task<User?> GetAuthenticatedUserFromJwt(AuthenticateJwtCommandResponse authenticateJwtCommandResponse, CancellationToken cancellationToken)
    {
        // The user id is the NameIdentifier claim; when it is missing or empty, null is returned
        // and the repository is not queried.
        var userId = authenticateJwtCommandResponse.Claims
            .FirstOrDefault(cl => cl.Type == ClaimTypes.NameIdentifier)?.Value;
        if (string.IsNullOrEmpty(userId))
        {
            return null;
        }

        var authenticatedUser = await _userRepository.GetById(userId, cancellationToken);
        return authenticatedUser;
    }

    private static (SingleSignOnType?, SingleSignOnProvider?) GetSsoTypeAndProvider(AuthenticateJwtCommandResponse authenticateJwtCommandResponse)
    {
        var ssoProviderValue = authenticateJwtCommandResponse.Claims
            .FirstOrDefault(cl => cl.Type == "AuthProvider")?.Value;
        var ssoTypeValue = authenticateJwtCommandResponse.Claims
            .FirstOrDefault(cl => cl.Type == "AuthType")?.Value;

        // Parsing ignores case, so a claim value of "openidconnect" still yields
        // SingleSignOnType.OpenIdConnect.
        var isSsoProviderValid = Enum.TryParse(ssoProviderValue ?? string.Empty, true, out SingleSignOnProvider ssoProvider);
        var isSsoTypeValid = Enum.TryParse(ssoTypeValue ?? string.Empty, true, out SingleSignOnType ssoType);
        // If either parse fails both values are returned as null, so the caller never receives a
        // half-parsed pair.
        if (!isSsoProviderValid || !isSsoTypeValid)
        {
            return (null, null);
        }

        return (ssoType, ssoProvider);
    }

    private string? GetSsoSessionId(RefreshSsoAccessTokenCommandRequest request)
    {
        string? ssoSessionId = null;
        try
        {
            // The access token is validated again on its own here; any exception other than
            // cancellation is logged and leaves the session id null, which Handle treats as a
            // missing claim.
            var claimsPrincipal = _authTokenHelper.ValidateToken(request.AccessToken);
            ssoSessionId = claimsPrincipal.FindFirst("SsoSessionId")?.Value;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Log.Error(exception, "Failed to validate received JWT while refreshing SSO access token");
        }

        return ssoSessionId;
    }

    private async Task<bool> TryValidateAndExtendIdpSession(
        SingleSignOnType type,
        SingleSignOnProvider provider,
        string ssoSessionId,
        CancellationToken cancellationToken)
    {
        try
        {
            if (type != SingleSignOnType.OpenIdConnect)
            {
                Log.Warning("SSO type {SsoType} is not currently supported for session validation, skipping validation", type);
                return true;
            }

            var cookieTokens = await TryGetOpenIdCookieTokens(ssoSessionId);
            var cookieAccessToken = cookieTokens.AccessToken;
            var cookieRefreshToken = cookieTokens.RefreshToken;
            // No ticket for the session, or a ticket lacking either token, counts as a dead
            // provider session.
            if (string.IsNullOrWhiteSpace(cookieAccessToken) || string.IsNullOrWhiteSpace(cookieRefreshToken))
            {
                return false;
            }

            var userInfoRequest = await _openIdConnectRequestsFactory.CreateUserInfoRequest(provider, cancellationToken);
            var response = await userInfoRequest.Execute(cookieAccessToken, cancellationToken);
            // A failed UserInfo call, for example with an expired provider access token, falls
            // back to the IdP token helper; its success returns true at once, skipping the refresh
            // request and ticket write below.
            if (response.Result != Response.ResultType.Success)
            {
                Log.Warning("UserInfo request failed for SSO session {SsoSessionId} with provider {SsoProvider} while authenticating JWT access token, response: {Response}",
                    ssoSessionId, provider, response);

                var refreshedTokens = await _ssoIdpTokenHelper.TryRefreshIdpTokens(provider, cookieAccessToken,
                    cookieRefreshToken, ssoSessionId, cancellationToken);
                if (refreshedTokens == null)
                {
                    Log.Error("Failed to refresh IdP tokens for SSO session {SsoSessionId} with provider {SsoProvider} while authenticating JWT access token",
                        ssoSessionId, provider);
                    return false;
                }

                return true;
            }

            // The provider refresh call also runs when UserInfo succeeded, so the cached
            // tokens are renewed on every use.
            var idpRefreshTokenRequest = await _openIdConnectRequestsFactory.CreateRefreshAccessTokenRequest(provider, cancellationToken);
            // The refresh request sends both cookie tokens; on failure the ticket is left
            // untouched and false is returned.
            var refreshResponse = await idpRefreshTokenRequest.Execute(cookieAccessToken, cookieRefreshToken, cancellationToken);
            if (refreshResponse.Result != Response.ResultType.Success)
            {
                return false;
            }

            // Only this path writes the refreshed provider tokens back to the cached ticket from
            // this method.
            await ApplyOidcRefreshToTicket(refreshResponse, cookieAccessToken, cookieRefreshToken, ssoSessionId);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Any non-cancellation exception from the lookup, the provider requests or the ticket
            // write becomes false, so Handle reports an expired provider session; cancellation
            // still propagates.
            Log.Warning(exception, "Failed to refresh SSO user session on IdP.");
            return false;
        }

        return true;
    }

    private async Task<(string? AccessToken, string? RefreshToken)> TryGetOpenIdCookieTokens(string ssoSessionId)
    {
        string? accessToken = null;
        string? refreshToken = null;
        // When the mapper has no key for the session id, both tokens stay null and the caller
        // returns false.
        var sessionTicketKey = await _cacheTicketStore.GetMapper().GetTicketKeyAsync(ssoSessionId);
        if (!string.IsNullOrWhiteSpace(sessionTicketKey))
        {
            var sessionTicket = await _cacheTicketStore.RetrieveAsync(sessionTicketKey!);
            // Reads the tokens stored in the ticket's authentication properties under the names
            // "access_token" and "refresh_token".
            accessToken = sessionTicket?.Properties.GetTokenValue("access_token");
            refreshToken = sessionTicket?.Properties.GetTokenValue("refresh_token");
        }
        return (accessToken, refreshToken);
    }

    private async Task<RefreshSsoAccessTokenCommandResponse> InvalidateRefreshTokenAndReturnError(AuthTokenDto refreshTokenDto, CancellationToken cancellationToken)
    {
        // The token is deleted by Id; a failed delete is only logged, and the caller receives the
        // same error response either way.
        var deleteRefreshTokenCommandResponse = await _mediator.Send(
            new DeleteRefreshTokenCommandRequest()
            {
                Input = refreshTokenDto.Id!,
                QueryToCall = DeleteRefreshTokenQueryType.ById
            }, cancellationToken);
        if (deleteRefreshTokenCommandResponse.Result != DeleteRefreshTokenCommandResponse.ResultType.Success)
        {
            Log.Error("Unable to delete refresh token, ({Message})", deleteRefreshTokenCommandResponse.ResponseMessage);
        }

        return new RefreshSsoAccessTokenCommandResponse()
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = "Unable to perform this action because your login session has expired. Please try to login again",
            ResponseKey = "REST_API_MSG_REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID"
        };
    }

    private async Task<RefreshSsoAccessTokenCommandResponse> UpdateRefreshTokenAndGetNewAccessToken(User authenticatedUser, AuthTokenDto refreshToken,
        SingleSignOnType ssoType, SingleSignOnProvider ssoProvider, string ssoSessionId, CancellationToken cancellationToken)
    {
        // Sliding expiry: with TokenExpiryHours set to 24, a refresh at 10:00 UTC moves expiry to
        // 10:00 UTC the next day, while the token string itself stays the same.
        var newRefreshTokenExpirationTime = DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours);
        // The expiry update comes first; if it fails, no JWT is generated.
        var isUpdated = await _refreshTokenRepository.Update(refreshToken.Id!, AuthTokenUpdateDefinitions.ExpirationTime(newRefreshTokenExpirationTime), cancellationToken);
        if (!isUpdated)
        {
            return new RefreshSsoAccessTokenCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Failed to update refresh token",
                ResponseKey = "REST_API_MSG_UPDATE_REFRESH_TOKEN_FAILED"
            };
        }

        // The new JWT is given the same refresh token, provider, type and session id that the next
        // refresh reads back from it.
        var jwtToken = _authTokenHelper.GenerateJwtAccessToken(
            authenticatedUser.ToDto(),
            refreshToken.ToEntity(),
            ssoProvider.ToString(),
            ssoType.ToString(),
            ssoSessionId,
            authenticatedUser.TenantId
        );

        return new RefreshSsoAccessTokenCommandResponse()
        {
            AccessToken = jwtToken.Token,
            AccessTokenExpiryTime = jwtToken.ExpirationTime,
            RefreshToken = refreshToken.TokenString,
            RefreshTokenExpiryTime = newRefreshTokenExpirationTime
        };
    }

    private async Task ApplyOidcRefreshToTicket(
        RefreshAccessTokenResponse oidcRefreshResponse,
        string cookieAccessToken,
        string cookieRefreshToken,
        string ssoSessionId)
    {
        // A provider may omit a new access or refresh token, so the cookie values are kept in that
        // case.
        var resolvedAccessToken = oidcRefreshResponse.AccessToken ?? cookieAccessToken;
        var resolvedRefreshToken = oidcRefreshResponse.RefreshToken ?? cookieRefreshToken;
        // Only a positive ExpiresIn sets an expiry, for example 3600 gives now plus one hour; null
        // or zero leaves the ticket's expiry as it was.
        var resolvedExpiresAt = oidcRefreshResponse.ExpiresIn is > 0
            ? DateTimeOffset.UtcNow.AddSeconds(oidcRefreshResponse.ExpiresIn.Value)
            : (DateTimeOffset?)null;

        await UpdateCachedOpenIdCookieTicket(ssoSessionId, resolvedAccessToken, resolvedRefreshToken, resolvedExpiresAt);
    }

    private async Task UpdateCachedOpenIdCookieTicket(
        string ssoSessionId,
        string? newAccessToken,
        string? newRefreshToken,
        DateTimeOffset? newExpiresAt)
    {
        // A missing session id, ticket key, ticket or ticket properties each end the update
        // silently with nothing written.
        if (string.IsNullOrWhiteSpace(ssoSessionId))
        {
            return;
        }

        var ticketKey = await _cacheTicketStore.GetMapper().GetTicketKeyAsync(ssoSessionId);
        if (string.IsNullOrWhiteSpace(ticketKey))
        {
            return;
        }

        var ticket = await _cacheTicketStore.RetrieveAsync(ticketKey);
        if (ticket?.Properties == null)
        {
            return;
        }

        // Tokens with a repeated name collapse to the last stored value, and null values become
        // empty strings, which are dropped before storing.
        var tokens = ticket.Properties.GetTokens()
            .GroupBy(t => t.Name)
            .ToDictionary(g => g.Key, g => g.Last().Value ?? string.Empty);

        if (!string.IsNullOrWhiteSpace(newAccessToken))
        {
            tokens["access_token"] = newAccessToken;
        }

        if (!string.IsNullOrWhiteSpace(newRefreshToken))
        {
            tokens["refresh_token"] = newRefreshToken;
        }

        // The "expires_at" token and the ticket's ExpiresUtc are set from the same instant, in
        // round-trip format, so the two agree.
        if (newExpiresAt.HasValue && !string.IsNullOrWhiteSpace(newExpiresAt.Value.ToString("o")))
        {
            tokens["expires_at"] = newExpiresAt.Value.ToString("o");
            ticket.Properties.ExpiresUtc = newExpiresAt.Value;
        }

        // Stamps the ticket with the current UTC ticks on every renewal.
        ticket.Properties.SetString("cookieIssuedTicks", DateTimeOffset.UtcNow.Ticks.ToString());

        // Blank values are filtered out, and StoreTokens replaces the ticket's stored token set
        // with this list.
        var updatedTokens = tokens
            .Where(kv => !string.IsNullOrWhiteSpace(kv.Value))
            .Select(kv => new AuthenticationToken { Name = kv.Key, Value = kv.Value! })
            .ToList();
        ticket.Properties.StoreTokens(updatedTokens);

        // The ticket is renewed under the same key, so the session id to ticket key mapping still
        // points at it.
        await _cacheTicketStore.RenewAsync(ticketKey, ticket);
    }
}
