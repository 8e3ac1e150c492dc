/*
 * Signs in a user who arrives through single sign-on. The handler reads the provider, type,
 * session id, email and optional tenant claims from the request's ClaimsIdentity. It picks a claim
 * provider for the parsed provider, which supplies the SSO user id and a role that is mapped to a
 * UserRole. The user is looked up by SSO id through the mediator: a found user is synced through
 * the update pipeline when its stored data differs, and otherwise a new user is created through
 * the create pipeline. Both paths end in CreateSuccessAuthenticateCommandResponse, which stores a
 * new refresh token and issues a JWT access token.
 */
using System.Security.Claims;
using MediatR;

namespace jalridex.mdss.identity.service;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.singlesignon;
using Serilog;

internal class AuthenticateSsoCommandHandler(
    IMediator mediator,
    ICreateUserPipeline createUserPipeline,
    IUpdateUserPipeline updateUserPipeline,
    IClaimProviderFactory claimProviderFactory,
    IAuthTokenHelper authTokenHelper,
    ISettingsRepository settingsRepository,
    IRefreshTokenRepository refreshTokenRepository) : IRequestHandler<AuthenticateSsoCommandRequest, AuthenticateSsoCommandResponse>
{
    /// <summary>
    /// The primary-constructor arguments are kept in these fields, and every method below goes
    /// through them; none is reassigned in this class.
    /// </summary>
    private IMediator _mediator = mediator;
    private ICreateUserPipeline _createUserPipeline = createUserPipeline;
    private IUpdateUserPipeline _updateUserPipeline = updateUserPipeline;
    private IClaimProviderFactory _claimProviderFactory = claimProviderFactory;
    private IAuthTokenHelper _authTokenHelper = authTokenHelper;
    private ISettingsRepository _settingsRepository = settingsRepository;
    private IRefreshTokenRepository _refreshTokenRepository = refreshTokenRepository;
    
    public async Task<AuthenticateSsoCommandResponse> Handle(AuthenticateSsoCommandRequest request, CancellationToken cancellationToken)
    {
        // This check sits before the try, so a request that is already cancelled surfaces to the
        // caller as OperationCanceledException. Cancellation detected later, inside GetCurrentUser
        // or TryUpdateUser, is caught by the generic catch and becomes an AnErrorHasOccurred
        // response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // AuthProvider, AuthType and SsoSessionId are required claims, and their values are
            // later written into the access token. The first one that is missing throws
            // SsoAuthPropertiesException, which the first catch turns into the
            // InvalidSsoProperties response.
            var ssoProviderClaim = 
                request.LoggedInIdentity.Claims.FirstOrDefault(o => o.Type == "AuthProvider") ?? 
                throw new SsoAuthPropertiesException("Provider not found");
            
            var ssoTypeClaim = 
                request.LoggedInIdentity.Claims.FirstOrDefault(o => o.Type == "AuthType") ?? 
                throw new SsoAuthPropertiesException("Type not found");
            
            var ssoSessionIdClaim = 
                request.LoggedInIdentity.Claims.FirstOrDefault(o => o.Type == "SsoSessionId") ?? 
                throw new SsoAuthPropertiesException("Token not found");

            // The resolved claim's value becomes the Email. It is also the UserName and FullName
            // fallback when the identity has no Name.
            var emailClaim = ClaimsIdentityHelper.ResolveEmailOrUpn(request.LoggedInIdentity);
            // TenantId is optional and may stay null. CreateUser turns a null, empty or whitespace
            // value into a null TenantId.
            var tenantIdClaim = request.LoggedInIdentity.Claims.FirstOrDefault(o => o.Type == "TenantId");

            // Parsing ignores letter case, so a value that differs from an enum member only in
            // case still parses. A value that matches no member throws ArgumentException, which
            // falls to the generic catch rather than to InvalidSsoProperties.
            var ssoProvider = Enum.Parse<SingleSignOnProvider>(ssoProviderClaim.Value, true);
            var claimProvider = _claimProviderFactory.CreateSsoClaimProvider(ssoProvider);

            // The provider-specific claim provider decides which incoming claim identifies the
            // user and which role is mapped. The identifier's value is the SSO id used for the
            // lookup and stored on created users.
            var (userIdentifierClaim, mappedRole) = claimProvider.CreateClaims(request.LoggedInIdentity);
            
            // Create a legacy UserRole for internal use 
            var legacyRole = AbacRoleMapper.MapAbacRoleToUserRole(mappedRole);

            // Null here covers both a failed lookup and a missing user, and either way control
            // goes straight to creation.
            var currentUser = await GetCurrentUser(userIdentifierClaim, cancellationToken);
            if (currentUser != null)
            {
                UserDto? updatedUser = await TryUpdateUser(
                    currentUser,
                    request.LoggedInIdentity,
                    emailClaim,
                    legacyRole,
                    tenantIdClaim,
                    userIdentifierClaim, 
                    cancellationToken);
                
                // If TryUpdateUser returns null, meaning the role update response had no
                // UpdatedUser, control falls through to CreateUser below with the same claims.
                if (updatedUser is not null)
                {
                    return await CreateSuccessAuthenticateCommandResponse(updatedUser, 
                        ssoProviderClaim.Value, 
                        ssoTypeClaim.Value,
                        ssoSessionIdClaim.Value,
                        cancellationToken);
                }
            }

            var createUserResponse = await CreateUser(request, emailClaim, tenantIdClaim, userIdentifierClaim, legacyRole, cancellationToken);
            // A failed create, or a successful one with no User, is reported as
            // AnErrorHasOccurred. It carries the create pipeline's own ResponseKey and
            // ResponseMessage instead of the generic text.
            return createUserResponse.Result != AddUserResponse.ResultType.Success || createUserResponse.User is null
                ? new AuthenticateSsoCommandResponse()
                {
                    Result = AuthenticateSsoCommandResponse.ResultType.AnErrorHasOccurred,
                    ResponseKey = createUserResponse.ResponseKey,
                    ResponseMessage = createUserResponse.ResponseMessage
                }
                : await CreateSuccessAuthenticateCommandResponse(createUserResponse.User, 
                    ssoProviderClaim.Value, 
                    ssoTypeClaim.Value,
                    ssoSessionIdClaim.Value,
                    cancellationToken);
        }
        catch (SsoAuthPropertiesException e)
        {
            // Only a missing required claim reaches this catch.
            Log.Error(e, "({LibraryName}) One or multiple SSO properties failed to initialize", LoggerName.Identity);
            return InvalidSsoAuthenticateCommandResponse();
        }
        catch (Exception e)
        {
            Log.Error(e, "({LibraryName}) SSO Authentication failed", LoggerName.Identity);
            return GenericErrorAuthenticateCommandResponse();
        }
    }

    /// <summary>
    /// Builds the create parameters from the claims. UserName and FullName both take the identity's
    /// Name, falling back to the email value when Name is null, and the request runs under the
    /// fixed CurrentUserId "System".
    /// </summary>
    private async Task<AddUserResponse> CreateUser(
        AuthenticateSsoCommandRequest request,
        Claim emailClaim,
        Claim? tenantIdClaim,
        Claim userIdentifierClaim,
        UserRole role,
        CancellationToken cancellationToken)
    {
        var userCreateResponse = await _createUserPipeline.Handle(
                                     new CreateUserPipelineRequest
                                     {
                                         CreateParameters = new CreateUserParameters
                                         {
                                             UserName = request.LoggedInIdentity.Name ?? emailClaim.Value,
                                             FullName = request.LoggedInIdentity.Name ?? emailClaim.Value,
                                             Email = emailClaim.Value,
                                             Role = role,
                                             SsoUserId = userIdentifierClaim.Value,
                                             TenantId = string.IsNullOrWhiteSpace(tenantIdClaim?.Value) ? null : tenantIdClaim.Value
                                         },
                                         CurrentUserId = "System"
                                     },
                                     cancellationToken);
        return userCreateResponse;
    }
    
    /// <summary>
    /// Issues the token pair for an authenticated user. When the single-user-session setting is on,
    /// all of the user's existing refresh tokens are deleted first; if this ran after Add, the
    /// token just stored would be deleted with the rest.
    /// </summary>
    private async Task<AuthenticateSsoCommandResponse> CreateSuccessAuthenticateCommandResponse(UserDto userDto,
        string provider,
        string ssoType,
        string ssoSessionId, 
        CancellationToken cancellationToken = default)
    {
        var isSsoSingleUserSessionEnabled = await _settingsRepository.GetSingleUserSession(cancellationToken);
        if (isSsoSingleUserSessionEnabled)
        {
            await _refreshTokenRepository.DeleteAllByUserId(userDto.Id, cancellationToken);
        }
        
        AuthToken newRefreshToken = _authTokenHelper.GenerateRefreshToken(userDto.Id);
        // If Add reports false, SsoException is thrown before any access token is generated.
        // Handle's generic catch then returns AnErrorHasOccurred.
        var createdRefreshToken = await _refreshTokenRepository.Add(newRefreshToken, cancellationToken);
        
        if (!createdRefreshToken)
        {
            throw new SsoException("Failed to generate refresh token for SSO user");
        }

        // The JWT is built from the user, the refresh token just stored, the three SSO claim
        // values and the user's TenantId.
        JwtToken securityToken = _authTokenHelper.GenerateJwtAccessToken(
            userDto,
            newRefreshToken,
            provider,
            ssoType,
            ssoSessionId,
            userDto.TenantId);

        // RefreshToken is the TokenString of the token just stored. Both expiry times come from
        // the generated tokens.
        return new AuthenticateSsoCommandResponse()
        {
            Result = AuthenticateSsoCommandResponse.ResultType.Success,
            User = userDto,
            SecurityToken = securityToken.Token,
            RefreshToken = newRefreshToken.TokenString,
            AccessTokenExpiryTime = securityToken.ExpirationTime,
            RefreshTokenExpiryTime = newRefreshToken.Expires,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }

    /// <summary>
    /// Queries the user by SSO id through the mediator with QueryToCall.GetBySsoId. Any non-success
    /// result, or a success with a null User, becomes null.
    /// </summary>
    private async Task<User?> GetCurrentUser(Claim userIdentifierClaim, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var getUserResponse = await _mediator.Send(
                                  new GetUserQueryRequest
                                  {
                                      Input = userIdentifierClaim.Value,
                                      QueryToCall = QueryToCall.GetBySsoId
                                  },
                                  cancellationToken);
        
        return getUserResponse.Result != GetUserQueryResponse.ResultType.Success || getUserResponse.User == null
            ? null
            : getUserResponse.User;
    }
    
    /// <summary>
    /// Syncs the stored user with the incoming claims. It builds a DTO from the claims with an
    /// empty Id and compares it with the stored user's DTO through UserComparer. When the two
    /// compare equal, nothing is written and the stored DTO is returned.
    /// </summary>
    private async Task<UserDto?> TryUpdateUser(
        User currentUser, 
        ClaimsIdentity userIdentity, 
        Claim emailClaim,
        UserRole role,
        Claim? tenantIdClaim,
        Claim userIdentifierClaim,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var retrievedUser = new UserDto
        {
            Id = string.Empty,
            UserName = userIdentity.Name ?? emailClaim.Value,
            FullName = userIdentity.Name ?? emailClaim.Value,
            Email = emailClaim.Value,
            Role = role,
            TenantId = tenantIdClaim?.Value,
            SsoUserId = userIdentifierClaim.Value
        };

        var userComparer = new UserComparer();
        if (!userComparer.Equals(currentUser.ToDto(), retrievedUser))
        {
            // Two pipeline calls run in order, both under the user's own id: first name and email
            // as SsoUserData, then the role as SsoUserRole. Only the second call's response is
            // read, and its UpdatedUser, possibly null, becomes the result.
            await _updateUserPipeline.Handle(
                new UpdateUserPipelineRequest()
                {
                    CurrentUserId = currentUser.Id,
                    Type = UpdateUserPipelineRequest.UpdateType.SsoUserData,
                    UpdateParameters = new UpdateUserParameters()
                    {
                        UserId = currentUser.Id, 
                        UserName = userIdentity.Name ?? emailClaim.Value,
                        FullName = userIdentity.Name ?? emailClaim.Value,
                        Email = emailClaim.Value,
                    }
                }, 
                cancellationToken);
            
            UpdateUserPipelineResponse updateUserPipelineResponse = await _updateUserPipeline.Handle(
                new UpdateUserPipelineRequest()
                {
                    CurrentUserId = currentUser.Id,
                    Type = UpdateUserPipelineRequest.UpdateType.SsoUserRole,
                    UpdateParameters = new UpdateUserParameters()
                    {
                        UserId = currentUser.Id,
                        Role = role
                    }
                }, 
                cancellationToken);

            return updateUserPipelineResponse.UpdatedUser;
        }

        return currentUser.ToDto()!;
    }

    /// <summary>
    /// Returned only from the SsoAuthPropertiesException catch.
    /// </summary>
    private static AuthenticateSsoCommandResponse InvalidSsoAuthenticateCommandResponse()
    {
        return new AuthenticateSsoCommandResponse()
        {
            Result = AuthenticateSsoCommandResponse.ResultType.InvalidSsoProperties,
            ResponseKey = "REST_API_MSG_INVALID_SSO_PROPERTIES",
            ResponseMessage = "One or multiple SSO properties failed to initialize"
        };
    }
    
    /// <summary>
    /// Returned for every other exception caught in Handle, including cancellation detected inside
    /// the try.
    /// </summary>
    private static AuthenticateSsoCommandResponse GenericErrorAuthenticateCommandResponse()
    {
        return new AuthenticateSsoCommandResponse()
        {
            Result = AuthenticateSsoCommandResponse.ResultType.AnErrorHasOccurred,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred"
        };
    }
}
