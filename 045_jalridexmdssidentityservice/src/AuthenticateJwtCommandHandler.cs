/*
 * Authenticates a request by its JWT access token. The token is validated, its subject user is
 * loaded and matched against the token's name and email claims, and the refresh token carried
 * encrypted in the UserData claim is decrypted, looked up and checked for expiry. When the caller
 * asks to extend the session, the stored refresh token's expiry is pushed forward, but first an
 * SSO user's identity-provider session must be confirmed as still live. A success carries the
 * user, the token's claims with permission claims rebuilt from IAbacRepository, and both tokens
 * with their expiry times. Most failures come back as error responses with a response key rather
 * than as exceptions.
 */
using System.Security.Claims;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.identity.service;

internal class AuthenticateJwtCommandHandler : IRequestHandler<AuthenticateJwtCommandRequest, AuthenticateJwtCommandResponse>
{
    private IAuthTokenHelper _authTokenHelper;
    private IRefreshTokenRepository _refreshTokenRepository;
    /// <summary>
    /// Creates the AES instance that decrypts the refresh token from the UserData claim; a new one
    /// is made on each ValidateRefreshToken call.
    /// </summary>
    private IManagedAesFactory _refreshTokenManagedAesFactory;
    private IAbacRepository _abacRepository;
    private readonly IUserRepository _userRepository;
    private readonly ISsoIdpTokenHelper _ssoIdpTokenHelper;

    public AuthenticateJwtCommandHandler(
        IAuthTokenHelper authTokenHelper,
        IUserRepository userRepository,
        IRefreshTokenRepository refreshTokenRepository,
        IManagedAesFactory managedAesFactory,
        ISsoIdpTokenHelper ssoIdpTokenHelper,
        IAbacRepository AbacRepository)
    {
        _authTokenHelper = authTokenHelper;
        _refreshTokenRepository = refreshTokenRepository;
        _refreshTokenManagedAesFactory = managedAesFactory;
        _abacRepository = AbacRepository;
        // These two dependencies are null-checked; the other four are stored as given.
        _userRepository = userRepository ?? throw new ArgumentNullException(nameof(userRepository));
        _ssoIdpTokenHelper = ssoIdpTokenHelper ?? throw new ArgumentNullException(nameof(ssoIdpTokenHelper));
    }

    public async Task<AuthenticateJwtCommandResponse> Handle(AuthenticateJwtCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ClaimsPrincipal principal;
        // Any exception from validation other than cancellation means an invalid token, while
        // cancellation propagates to the caller.
        try
        {
            principal = _authTokenHelper.ValidateToken(request.JwtToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Debug(ex, "JWT token invalid.");
            return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_TOKEN_INVALID", "JWT token is invalid");
        }

        // This catch has no filter. Any exception from here on therefore becomes the generic
        // AUTHENTICATION_FAILED response, including cancellation during the repository calls and a
        // bad exp claim in the response mapping.
        try
        {
            // A null Identity does not compare as true, so it is rejected the same way as an
            // unauthenticated one.
            if (principal.Identity?.IsAuthenticated != true)
            {
                return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_TOKEN_INVALID", "JWT token is invalid");
            }

            var userId = principal.FindFirstValue(ClaimTypes.NameIdentifier);
            if (string.IsNullOrWhiteSpace(userId))
            {
                return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_INVALID_TOKEN_CLAIMS", "Invalid token claims");
            }

            User? user = await _userRepository.GetById(userId, cancellationToken);
            if (user == null)
            {
                return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_USER_DOES_NOT_EXIST", "User does not exist");
            }

            // The stored user must still carry exactly the user name and email written into the
            // token, so a changed email makes tokens issued before the change fail here.
            if (!IsUserValid(principal, user))
            {
                return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_USER_NOT_VALID", "User is not valid");
            }

            return await ValidateRefreshTokenAndExtendSession(request, principal, user, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error authenticating with JWT");
            return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED", "Authentication failed");
        }
    }

    /// <summary>
    /// Runs only after the user checks pass. It validates the refresh token, extends it when asked
    /// and not throttled, then builds the success response with freshly loaded permissions.
    /// </summary>
    private async Task<AuthenticateJwtCommandResponse> ValidateRefreshTokenAndExtendSession(AuthenticateJwtCommandRequest request, ClaimsPrincipal principal, User user, CancellationToken cancellationToken)
    {
        (bool refreshTokenValid, AuthenticateJwtCommandResponse? errorResponse, AuthToken? refreshToken) = await ValidateRefreshToken(principal, cancellationToken);
        if (!refreshTokenValid)
        {
            // ValidateRefreshToken sets errorResponse on every false result and refreshToken on
            // every true one, which the null-forgiving operators in this method rely on.
            return errorResponse!;
        }

        // When throttled, both the SSO session check and the write are skipped. Example with
        // TokenExpiryHours = 8: a token extended 30 seconds ago expires 30 seconds short of now +
        // 8 h, so the gap is under a minute and nothing is written, but a token extended 10
        // minutes ago is written again.
        if (request.ShouldExtendSession && !ShouldThrottleDbWrites(refreshToken!))
        {
            // Local users can be authenticated by validating the refresh token
            if (!HasLocalAuthProvider(principal)
                && !await HasValidSsoSession(principal, cancellationToken))
            {
                return GetErrorResponse("REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_IDP_SESSION_EXPIRED", "SSO provider session has expired");
            }

            // The new expiry is counted from now, not from the old expiry, so each extension
            // grants a full TokenExpiryHours window.
            await _refreshTokenRepository.Update(
                refreshToken!.Id,
                AuthTokenUpdateDefinitions.ExpirationTime(DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours)),
                cancellationToken);
        }

        // Permissions are read on every call, so a change reaches the returned claims without a
        // new token being issued.
        var permissions = await _abacRepository.GetAllUserPermissions(user.Id, cancellationToken);

        var permissionClaims = permissions.Select(p => new Claim("permission", p));

        // Combine existing claims with permission claims
        var updatedClaims = principal.Claims
            .Where(c => c.Type != "permission") // Exclude old permission claims if any
            .Concat(permissionClaims);
        // AccessTokenExpiryTime reads the exp claim as Unix seconds, and a missing claim gives 0,
        // the Unix epoch. int.Parse throws on a non-integer or out-of-range value, which ends in
        // Handle's catch. The request's access token is echoed back, and RefreshToken is the
        // decrypted plaintext string. Claims stays a deferred query until it is enumerated.
        return new AuthenticateJwtCommandResponse
        {
            User = new jalridex.mdss.singlesignon.AuthenticatedUserDto
            {
                UserId = user.Id,
                Email = user.Email,
                Role = user.Role.ToString()
            },
            Claims = updatedClaims,
            AccessToken = request.JwtToken,
            AccessTokenExpiryTime = DateTimeOffset.FromUnixTimeSeconds(int.Parse(principal.Claims.FirstOrDefault(cl => cl.Type == "exp")?.Value ?? "0")).UtcDateTime,
            RefreshToken = refreshToken!.TokenString,
            RefreshTokenExpiryTime = refreshToken.Expires
        };
    }

    /// <summary>
    /// Needs the AuthType, AuthProvider and SsoSessionId claims. If any of them is missing or fails
    /// to parse, it logs and returns false, which the caller turns into IDP_SESSION_EXPIRED.
    /// Otherwise the provider check is delegated to ISsoIdpTokenHelper.
    /// </summary>
    private async Task<bool> HasValidSsoSession(ClaimsPrincipal principal, CancellationToken cancellationToken)
    {
        (SingleSignOnType? ssoType, SingleSignOnProvider? ssoProvider) = GetSsoTypeAndProvider(principal);
        string? ssoSecurityToken = principal.FindFirst("SsoSessionId")?.Value;
        if (ssoType == null || ssoProvider == null || ssoSecurityToken == null)
        {
            Log.Error(
                "Unable to determine SSO type, provider or security token from JWT claims while authenticating JWT access token (type: {Type}, provider: {Provider}, token: {Token}",
                ssoType,
                ssoProvider,
                ssoSecurityToken);
            return false;
        }

        return await _ssoIdpTokenHelper.HasValidSsoSession(ssoType.Value, ssoProvider.Value, ssoSecurityToken, cancellationToken);
    }

    /// <summary>
    /// Returns (true, null, token) on success and (false, error, null) otherwise. The checks run in
    /// order: claim present, decryptable, found by its plaintext string, not expired.
    /// </summary>
    private async Task<(bool isValid, AuthenticateJwtCommandResponse? errorResponse, AuthToken? refreshToken)> ValidateRefreshToken(ClaimsPrincipal principal, CancellationToken cancellationToken)
    {
        string? encryptedToken = principal.FindFirstValue(ClaimTypes.UserData);
        IManagedAes managedAes = _refreshTokenManagedAesFactory.CreateManagedAes();
        if (encryptedToken == null)
        {
            return (false, new AuthenticateJwtCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Refresh token is missing",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_MISSING"
            }, null);
        }

        string token;
        try
        {
            // Any decryption exception, such as bad base64 or a different key, becomes
            // REFRESH_TOKEN_INVALID.
            token = managedAes.DecryptUtf8FromBase64(encryptedToken);
        }
        catch (Exception)
        {
            return (false, new AuthenticateJwtCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Token decryption failed, likely due to key rotation",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_INVALID"
            }, null);
        }

        AuthToken? refreshToken = await _refreshTokenRepository.GetByTokenString(token, cancellationToken);
        if (refreshToken == null)
        {
            return (false, new AuthenticateJwtCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Refresh token not found",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_NOT_FOUND"
            }, null);
        }
            
        if (refreshToken.IsTokenExpired())
        {
            return (false, new AuthenticateJwtCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Refresh token expired",
                ResponseKey = "REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_EXPIRED"
            }, null);
        } 

        return (true, null, refreshToken);
    }

    /// <summary>
    /// A missing AuthProvider claim gives null, which counts as not local and sends the caller on
    /// to the SSO check.
    /// </summary>
    private static bool HasLocalAuthProvider(ClaimsPrincipal claimsPrincipal)
    {
        var authProviderClaimValue = claimsPrincipal.Claims
            .FirstOrDefault(cl => cl.Type == "AuthProvider")?.Value;
        // "99" is the AuthProvider claim value that password logins stamp into their tokens and
        // refreshes carry over, so those count as local.
        return string.Equals(authProviderClaimValue, "99", StringComparison.Ordinal);
    }

    /// <summary>
    /// Both claims must parse, ignoring case, for either value to be returned. A missing claim is
    /// parsed as an empty string, which fails. Enum.TryParse also accepts numeric strings, so a
    /// number parses even when no member has that value.
    /// </summary>
    private static (SingleSignOnType? ssoType, SingleSignOnProvider? ssoProvider) GetSsoTypeAndProvider(ClaimsPrincipal claimsPrincipal)
    {
        var authProviderClaimValue = claimsPrincipal.Claims.FirstOrDefault(cl => cl.Type == "AuthProvider")?.Value;
        var authTypeClaimValue = claimsPrincipal.Claims.FirstOrDefault(cl => cl.Type == "AuthType")?.Value;

        var isProviderValid = Enum.TryParse<SingleSignOnProvider>(authProviderClaimValue ?? string.Empty, ignoreCase: true, out var authProvider);
        var isTypeValid = Enum.TryParse<SingleSignOnType>(authTypeClaimValue ?? string.Empty, ignoreCase: true, out var authType);

        if (!isProviderValid || !isTypeValid)
        {
            return (null, null);
        }

        return (authType, authProvider);
    }

    private static AuthenticateJwtCommandResponse GetErrorResponse(string responseKey, string responseMessage)
    {
        return new AuthenticateJwtCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = responseMessage,
            ResponseKey = responseKey
        };
    }

    private static bool IsUserValid(ClaimsPrincipal claimsPrincipal, User user)
    {
        var userName = claimsPrincipal.FindFirstValue(ClaimTypes.Name);
        var emailAddress = claimsPrincipal.FindFirstValue(ClaimTypes.Email);

        // Ordinal comparison is case-sensitive, and a missing claim matches only a null field.
        return string.Equals(user.UserName, userName, StringComparison.Ordinal)
               && string.Equals(user.Email, emailAddress, StringComparison.Ordinal);
    }

    /// <summary>
    /// Measures the gap between the stored expiry and the expiry a new extension would set.
    /// Duration makes the gap absolute, so an expiry up to a minute later than now +
    /// TokenExpiryHours also throttles.
    /// </summary>
    private static bool ShouldThrottleDbWrites(AuthToken authToken)
    {
        var timespan = (authToken.Expires.Subtract(DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours))).Duration();
        return timespan.TotalMinutes < 1;
    }
}
