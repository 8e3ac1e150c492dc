using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using jalridex.mdcs.models;
using jalridex.mdcs.api.gateway;
using Swashbuckle.AspNetCore.Annotations;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// This class-level policy applies to every action. AllowAnonymous on an action lifts it, while an
/// action-level Authorize adds its own policy, and both then have to pass.
/// </summary>
[ApiController]
[Authorize(Policy = UserPrivilege.HasReadOnlyPrivileges)]
[Route("api/[controller]")]
[SwaggerTag("Create, list and update user accounts")]
public sealed class UserController : ControllerBase
{
    private readonly IUserCommandFactory _userCommandFactory;
    private readonly IQueryFactory _queryFactory;
    private readonly IAuditorFactory _auditorFactory;
    private readonly IUpdateUserPipeline _updateUserPipeline;
    private readonly IMediator _mediator;
    private readonly IUserCleanupPipeline _userCleanupPipeline;

    public UserController(IUserCommandFactory userCommandFactory, IQueryFactory queryFactory,
        IAuditorFactory auditorFactory, IUpdateUserPipeline updateUserPipeline, IMediator mediator,
        IUserCleanupPipeline userCleanupPipeline)
    {
        // Each dependency is checked for null here so a bad registration fails when the controller
        // is built, not partway through a request.
        _userCommandFactory = userCommandFactory ?? throw new ArgumentNullException(nameof(userCommandFactory));
        _queryFactory = queryFactory ?? throw new ArgumentNullException(nameof(queryFactory));
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        _updateUserPipeline = updateUserPipeline ?? throw new ArgumentNullException(nameof(updateUserPipeline));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _userCleanupPipeline = userCleanupPipeline ?? throw new ArgumentNullException(nameof(userCleanupPipeline));
    }

    /// <summary>
    /// Fetch active users
    /// </summary>
    /// <param name="startIndex">Start listing from index</param>
    /// <param name="count">The maximum number of items sent back for each listing</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the server was unable to create the response
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasAdministrativePrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Fetch active users")]
    [HttpGet("active/{startIndex}/{count}")]
    [Authorize(Policy = UserPrivilege.HasAdministrativePrivileges)]
    public async Task<ActionResult<EnumerateUsersDto>> EnumerateActiveUsers(string startIndex, string count,
        CancellationToken cancellationToken = default)
    {
        // Checked before parsing, so a request cancelled early does no work and raises
        // OperationCanceledException.
        cancellationToken.ThrowIfCancellationRequested();

        // int.TryParse accepts negative numbers and surrounding whitespace. Values such as "-5" or
        // " 10" pass and are forwarded as is. Only non-numeric or out-of-range text gives 400.
        if (!int.TryParse(startIndex, out var startIndexInt))
        {
            return BadRequest();
        }

        // Parsed separately from startIndex, so either value alone can cause the 400, and no query
        // runs in that case.
        if (!int.TryParse(count, out var countInt))
        {
            return BadRequest();
        }

        // A missing searchTerm header gives an empty StringValues rather than null. Repeated
        // headers are all passed through together in the one value.
        var searchTerm = Request.Headers["searchTerm"];
        var result = await _queryFactory
            .EnumerateActiveUsersDtoQuery(startIndexInt, countInt, searchTerm)
            .Execute(cancellationToken)
            .ConfigureAwait(false);
        return Ok(result);
    }

    /// <summary>
    /// Register a user
    /// </summary>
    /// <param name="registerUserParameters">The information needed to register a user</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the server was unable to create the response
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Can be called without need for authentication.
    /// New user will be created as having ReadOnly role.
    /// Only holders Administrative role can change the role of a user, for example to: ReadOnly / Administrative, to have access to the other endpoints.
    /// Inactive users only have access to this endpoint /api/user/register and /api/user/authenticate only, so this means they can only register
    /// to request for access and can only authenticate to check the account status. After an admin changes their role to a valid one then they can access the rest of the API.
    /// </remarks>
    [SwaggerOperation(Summary = "Register a user")]
    [HttpPost("register")]
    [AllowAnonymous]
    public async Task<ActionResult> Register([FromBody] RegisterUserParameters registerUserParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _userCommandFactory
            .RegisterUserCommand(registerUserParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // Registration is audited for every outcome, including name, email and password failures,
        // before the result is turned into a status code.
        var auditor = _auditorFactory
            .CreateRegisterAuditor();

        // If the audit write throws, the user may already be registered while the client gets an
        // error instead of the result.
        await auditor
            .LogRegisterUser(result, cancellationToken)
            .ConfigureAwait(false);

        // Every result value must be listed. Adding a new one to RegisterUserDto without mapping
        // it here makes this endpoint throw.
        return result.Result switch
        {
            RegisterUserDto.ResultType.FailedUserNameUsed => BadRequest(result),
            RegisterUserDto.ResultType.FailedPasswordTooCommon => BadRequest(result),
            RegisterUserDto.ResultType.FailedEmailUsed => BadRequest(result),
            RegisterUserDto.ResultType.FailedCannotCreateUser => BadRequest(result),
            RegisterUserDto.ResultType.Success => Ok(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Create a user
    /// </summary>
    /// <param name="createUserParameters">The information needed to create a user</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the server was unable to create the response
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasAdministrativePrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Create a user")]
    [HttpPost("create")]
    [Authorize(Policy = UserPrivilege.HasAdministrativePrivileges)]
    public async Task<ActionResult> Create([FromBody] CreateUserParameters createUserParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _userCommandFactory
            .CreateUserCommand(createUserParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // Unlike the register and authentication auditors, this one is created asynchronously from
        // the caller's id and must be awaited before use.
        var auditor = await _auditorFactory
            .CreateUserAuditor(this.GetCurrentUserId())
            .ConfigureAwait(false);

        await auditor
            .LogCreateUser(result, cancellationToken)
            .ConfigureAwait(false);

        // FailedCannotParseRole exists only for admin-created users, because registration always
        // assigns the ReadOnly role and has no role to parse.
        return result.Result switch
        {
            CreateUserDto.ResultType.FailedUserNameUsed => BadRequest(result),
            CreateUserDto.ResultType.FailedPasswordTooCommon => BadRequest(result),
            CreateUserDto.ResultType.FailedEmailUsed => BadRequest(result),
            CreateUserDto.ResultType.FailedCannotParseRole => BadRequest(result),
            CreateUserDto.ResultType.FailedCannotCreateUser => BadRequest(result),
            CreateUserDto.ResultType.Success => Ok(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Authenticate with a username and password to obtain a JWT token
    /// </summary>
    /// <param name="authenticateUserParameters">The information needed to obtain a JWT token</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the username or password is invalid or there were too many login attempts
    /// 403 (FORBIDDEN) when the account hasn't been activated by an admin
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>
    /// Most of the APIs require authentcation in the form of providing a JWT bearer token.
    /// Call this API in order to receive a token but please note that it's only valid for an hour so calls to it should be periodically.
    /// Inactive users only have access to this endpoint /api/user/register and /api/user/authenticate only, so this means they can only register
    /// to request for access and can only authenticate to check the account status. After an admin changes their role to a valid one then they can access the rest of the API.
    /// </remarks>
    [SwaggerOperation(Summary = "Authenticate with a username and password",
        Description =
            "Authenticate with a username and password to obtain a JWT token," +
            "Most of the APIs require authentication in the form of providing a JWT token. Call this API in order to receive a token but please note that it's only valid for an hour so it should be periodically refreshed.")]
    [HttpPost("authenticate")]
    [Produces("application/json")]
    [AllowAnonymous]
    public async Task<ActionResult<AuthenticateUserDto>> Authenticate(
        [FromBody] AuthenticateUserParameters authenticateUserParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _userCommandFactory
            .AuthenticateUserCommand(authenticateUserParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // Both successful and failed logins are audited here. The too-many-attempts result is
        // recorded as well.
        var auditor = _auditorFactory
            .CreateAuthenticationAuditor();

        await auditor
            .LogLoginUser(result, cancellationToken)
            .ConfigureAwait(false);

        // A new AuthenticateUserDto result must be added here, or a login attempt with that
        // outcome throws after it has already been audited.
        return result.Result switch
        {
            AuthenticateUserDto.ResultType.FailedInvalidUserNameOrPassword => BadRequest(result),
            AuthenticateUserDto.ResultType.FailedTooManyLoginAttempts => BadRequest(result),
            AuthenticateUserDto.ResultType.FailedAccountIsNotActivated => StatusCode(StatusCodes.Status403Forbidden,
                result),
            AuthenticateUserDto.ResultType.Success => Ok(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Refresh user token
    /// </summary>
    /// <param name="refreshUserParameters">The information needed to refresh jwt and refresh token</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the refresh failed or the refresh token has expired
    /// 404 (NOT FOUND) when user for the jwt cannot be found
    /// 401 (UNAUTHORIZED) when the username jwt is invalid(encryption method or phrase has changed)
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>
    /// The refresh token provides a way to exchange a valid JWT token for a new one if and only if the refresh token still exists in db. The refresh token can be invalidated
    /// if the user logs out or the refresh token time to live has passed(default 24 hours). Refresh endpoint is only available to Administrative and ReadOnly accounts.
    /// The JWT token is the only expiring entity. When JWT is about to expire one should use refresh endpoint in order to receive a new JWT token.
    /// After a JWT time to live has passed then the refresh endpoint will no longer accept such JWT token and will return unauthorized it the
    /// caller will have to use the authenticate endpoint with his credentials to receive a new JWT.
    /// </remarks>
    [SwaggerOperation(Summary = "Refresh user token")]
    [HttpPost("refreshToken")]
    [AllowAnonymous]
    public async Task<ActionResult> Refresh([FromBody] RefreshUserTokenParameters refreshUserParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Token refresh is not audited. The result is mapped straight to a status code.
        var result = await _userCommandFactory
            .RefreshUserTokenCommand(refreshUserParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        return result.Result switch
        {
            RefreshUserTokenDto.ResultType.Success => Ok(result),
            RefreshUserTokenDto.ResultType.Failed => BadRequest(result),
            RefreshUserTokenDto.ResultType.Expired => BadRequest(result),
            RefreshUserTokenDto.ResultType.NotFound => NotFound(result),
            RefreshUserTokenDto.ResultType.JwtNotValid => Unauthorized(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Logout
    /// </summary>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when no access token is provided
    /// 404 (NOT FOUND) when user for the jwt cannot be found
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>
    /// When the caller wants to logout then this API will invalidate all refresh tokens with the same JWT present in the authorization headers.
    /// After a user logs out the caller client should clear it's local refresh token and it's jwt in the local store. A user can login any moment
    /// using the /authenticate endpoint
    /// </remarks>
    [SwaggerOperation(Summary = "Logout")]
    [HttpPost("logout")]
    [AllowAnonymous]
    public async Task<ActionResult> Logout(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This endpoint is anonymous, so the bearer middleware does not reject a missing or bad
        // token here. The raw header is read by hand, and the logout command is the only check on
        // the token.
        var accessToken = ExtractAccessToken();
        // A missing header, an empty value or whitespace stops here with 400. The command is never
        // run and nothing is audited, so only requests that carry a token reach the logout audit.
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            return BadRequest(RestResponse.Error);
        }

        // Only the exact prefix "Bearer " (this casing, one trailing space) is stripped, and every
        // occurrence is removed, not just the leading one. A header like "bearer abc" reaches the
        // logout command unchanged, prefix included.
        var jwt = accessToken.Replace("Bearer ", string.Empty);
        var resultLogoutUserDto = await _userCommandFactory.LogoutUserCommand(jwt)
            .Execute(cancellationToken).ConfigureAwait(false);

        var auditor = _auditorFactory.CreateAuthenticationAuditor();
        await auditor.LogLogoutUser(resultLogoutUserDto, cancellationToken).ConfigureAwait(false);

        // Only success and user-not-found are mapped. Any other logout result throws after the
        // audit has been written.
        return resultLogoutUserDto.Result switch
        {
            LogoutUserDto.ResultType.Success => Ok(resultLogoutUserDto),
            LogoutUserDto.ResultType.UserNotFound => NotFound(resultLogoutUserDto),
            _ => throw new ArgumentOutOfRangeException(nameof(resultLogoutUserDto.Result))
        };
    }

    private string ExtractAccessToken()
    {
        // A missing header returns null rather than an empty string, so callers must check for
        // null or whitespace, as Logout does.
        if (!Request.Headers.TryGetValue("Authorization", out var headerValue))
        {
            return null;
        }

        // When several Authorization headers are sent, only the first value is used. An empty
        // header collection yields null, which the caller treats as a missing token.
        return headerValue.FirstOrDefault();
    }

    /// <summary>
    /// Update user role
    /// </summary>
    /// <param name="updateUserRoleParameters">The information needed to update a user role</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when there is an error while making the request
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasAdministrativePrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Update user role")]
    [HttpPut("role")]
    [Authorize(Policy = UserPrivilege.HasAdministrativePrivileges)]
    public async Task<ActionResult<UpdateUserRoleDto>> UpdateUserRole(
        [FromBody] UpdateUserRoleParameters updateUserRoleParameters,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The same id is used for the command and the auditor, so the audit entry is attributed to
        // the caller who made the change. The command uses it to reject a caller changing their
        // own role.
        var currentUserId = this.GetCurrentUserId();

        var result = await _userCommandFactory
            .UpdateUserRoleCommand(currentUserId, updateUserRoleParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // Auditing happens before the status mapping, so failed role changes are recorded too.
        var auditor = await _auditorFactory
            .CreateUserAuditor(currentUserId)
            .ConfigureAwait(false);

        await auditor
            .LogUpdateUserRole(result, cancellationToken)
            .ConfigureAwait(false);

        return result.Result switch
        {
            UpdateUserRoleDto.ResultType.Success => Ok(result),
            UpdateUserRoleDto.ResultType.FailedParsingError => BadRequest(result),
            UpdateUserRoleDto.ResultType.FailedRoleNotDefined => BadRequest(result),
            UpdateUserRoleDto.ResultType.FailedCurrentUserIsTheSameAsTargetUser => BadRequest(result),
            UpdateUserRoleDto.ResultType.FailedUserNotFound => BadRequest(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Fetch users
    /// </summary>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the server was unable to create the response
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasAdministrativePrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Fetch users")]
    [HttpGet("requests")]
    [Authorize(Policy = UserPrivilege.HasAdministrativePrivileges)]
    public async Task<ActionResult<EnumerateUsersDto>> EnumerateUserRequests(
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _queryFactory
            .EnumerateUserRequestsDtoQuery()
            .Execute(cancellationToken)
            .ConfigureAwait(false);
        return Ok(result);
    }

    /// <summary>
    /// Delete a user
    /// </summary>
    /// <param name="userId">User Id</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the server was unable to create the response
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasAdministrativePrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Delete a user")]
    [HttpDelete("{userId}")]
    [Authorize(Policy = UserPrivilege.HasAdministrativePrivileges)]
    public async Task<ActionResult<UserCleanupCommandResponse>> Delete(string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var currentUserId = this.GetCurrentUserId();
        
        // The current user id is passed so the pipeline can refuse self-deletion and removing the
        // only admin. Those two cases come back as result values, not exceptions.
        var result = await _userCleanupPipeline
            .Handle(new UserCleanupCommandRequest { CurrentUserId = currentUserId, ToDeleteUserId = userId }, cancellationToken)
            .ConfigureAwait(false);

        // The notification is published for every outcome, failures included, so the audit sees
        // attempts that were refused. It runs after the cleanup, and if a handler throws, the
        // client gets an error even when the user was already deleted.
        await _mediator.Publish(new UserCleanupNotification { RequestUserId = currentUserId,  AuditData = result },
            cancellationToken)
            .ConfigureAwait(false);

        // A missing target user gives 404, while the other refusals give 400. Any new cleanup
        // result must be mapped here, or it throws after the notification has gone out.
        return result.Result switch
        {
            UserCleanupCommandResponse.ResultType.Success => Ok(result),
            UserCleanupCommandResponse.ResultType.Failed => BadRequest(result),
            UserCleanupCommandResponse.ResultType.FailedUserNotFound => NotFound(result),
            UserCleanupCommandResponse.ResultType.FailedCurrentUserIsTheSameAsTargetUser => BadRequest(result),
            UserCleanupCommandResponse.ResultType.FailedOnlyAdmin => BadRequest(result),
            UserCleanupCommandResponse.ResultType.FailedToDeleteScanSchedules => BadRequest(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Update a user
    /// </summary>
    /// <param name="updateUserCommandRequest">The information needed to update a user</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the email is invalid or the password too common or username or password invalid
    /// 404 (NOT FOUND) when the user does not exist
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Only holders of HasReadOnlyPrivileges role can call this API</remarks>
    [SwaggerOperation(Summary = "Update a user")]
    [HttpPut]
    [Authorize(Policy = UserPrivilege.HasReadOnlyPrivileges)]
    public async Task<ActionResult<UpdateUserCommandResponse>> Update(
        [FromBody] UpdateUserCommandRequest updateUserCommandRequest,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The request user is resolved before the pipeline runs, because the pipeline works on the
        // request object set just below.
        var requestUser = await this.GetRequestUser(_queryFactory, cancellationToken)
            .ConfigureAwait(false);

        // RequestUser is always overwritten with the user resolved from the caller's token. Any
        // value sent in the body is ignored, so a caller cannot act as someone else through this
        // field.
        updateUserCommandRequest.RequestUser = requestUser;

        var updateUserCommandResponse = await _updateUserPipeline
            .Handle(updateUserCommandRequest, cancellationToken)
            .ConfigureAwait(false);

        // The auditor is created after the update, so the audit entry records the pipeline's
        // result whatever it was, including failures.
        var auditor = await _auditorFactory
            .CreateUserAuditor(this.GetCurrentUserId())
            .ConfigureAwait(false);

        await auditor
            .LogUpdateUser(updateUserCommandResponse, cancellationToken)
            .ConfigureAwait(false);

        // A missing user gives 404. Every validation failure gives 400 with the response body, so
        // clients tell the cases apart by the Result field.
        return updateUserCommandResponse.Result switch
        {
            UpdateUserCommandResponse.ResultType.Success => Ok(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedEmailInvalid => BadRequest(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedPasswordInvalid => BadRequest(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedFullNameInvalid => BadRequest(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedUserNotFound => NotFound(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedPasswordTooCommon => BadRequest(updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedInvalidUsernameOrPassword => BadRequest(
                updateUserCommandResponse),
            UpdateUserCommandResponse.ResultType.FailedCannotUpdateUser => BadRequest(updateUserCommandResponse),
            _ => throw new ArgumentOutOfRangeException(nameof(updateUserCommandResponse.Result))
        };
    }

    /// <summary>
    /// Used by the UI to validate the password requirements for updating a user password
    /// </summary>
    /// <param name="authenticateUserParameters">UserName and Password</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) When the validation is ok
    /// 400 (BAD REQUEST) when the user has reached the number of attempts
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    [HttpPost("validation")]
    [Authorize(Policy = UserPrivilege.HasReadOnlyPrivileges)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<ValidatePasswordDto>> ValidatePassword(
        [FromBody] AuthenticateUserParameters authenticateUserParameters, CancellationToken cancellationToken = default)
    {
        // Hidden from the API explorer, yet still routed and still requires the ReadOnly policy.
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _queryFactory
            .ValidatePasswordQuery(authenticateUserParameters)
            .Execute(cancellationToken)
            .ConfigureAwait(false);

        // Only success and too-many-attempts are handled. Any other validation result throws.
        return result.Result switch
        {
            ValidatePasswordDto.ResultType.Success => Ok(result),
            ValidatePasswordDto.ResultType.FailedTooManyValidationAttempts => BadRequest(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Request password reset
    /// </summary>
    /// <param name="resetPasswordCommandRequest">Username email</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) When request token request email is sent successfully
    /// 400 (BAD REQUEST) when smtp not enabled
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>
    /// This will send an email to the user associated email address with the given valid username. Email send is
    /// triggered via a configured smtp.
    /// </remarks>
    [SwaggerOperation(Summary = "Request password reset")]
    [HttpPost("password/reset")]
    [AllowAnonymous]
    public async Task<ActionResult<RequestResetPasswordCommandResponse>> RequestPasswordReset(
        [FromBody] RequestResetPasswordCommandRequest resetPasswordCommandRequest,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Handled through the mediator rather than a factory command. The only failure surfaced is
        // SMTP being disabled, so an unknown username still returns the handler's result as given.
        var result = await _mediator.Send(resetPasswordCommandRequest, cancellationToken).ConfigureAwait(false);
        return result.Result switch
        {
            RequestResetPasswordCommandResponse.ResultType.Success => Ok(result),
            RequestResetPasswordCommandResponse.ResultType.FailedSmtpNotEnabled => BadRequest(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Validate reset password link before updating
    /// </summary>
    /// <param name="validateResetPasswordCommandRequest">Token and userId from the validation link from email</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when token is valid
    /// 400 (BAD REQUEST) when token is invalid
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    [HttpPost("password/reset/validate")]
    [AllowAnonymous]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<ActionResult<ValidateResetPasswordCommandResponse>> ValidateResetPassword(
        [FromBody] ValidateResetPasswordCommandRequest validateResetPasswordCommandRequest,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Anonymous and hidden from the API explorer. The token and user id in the body are all
        // that is checked.
        var result = await _mediator.Send(validateResetPasswordCommandRequest, cancellationToken).ConfigureAwait(false);
        return result.Result switch
        {
            ValidateResetPasswordCommandResponse.ResultType.Success => Ok(result),
            ValidateResetPasswordCommandResponse.ResultType.FailedValidateTokenInvalid => BadRequest(result),
            _ => throw new ArgumentOutOfRangeException(nameof(result.Result))
        };
    }

    /// <summary>
    /// Reset user password
    /// </summary>
    /// <param name="updateResetPasswordCommandRequest">The user information used to update the password</param>
    /// <param name="cancellationToken">An optional cancellation token used to cancel the operation</param>
    /// <returns>
    /// 200 (OK) when successful
    /// 400 (BAD REQUEST) when the email is invalid or the password is invalid or too common
    /// </returns>
    /// <exception cref="OperationCanceledException">An optional cancellation token used to cancel the operation</exception>
    /// <remarks>Can be called without need for authentication. Validation token from the request password reset is required for this API to work</remarks>
    [SwaggerOperation(Summary = "Reset user password")]
    [HttpPost("password")]
    [AllowAnonymous]
    public async Task<ActionResult<ResetPasswordCommandResponse>> PasswordReset(
        [FromBody] ResetPasswordCommandRequest updateResetPasswordCommandRequest,
        CancellationToken cancellationToken = default)
    {
        // Anonymous: the reset token in the body, checked by the handler, stands in for
        // authentication.
        cancellationToken.ThrowIfCancellationRequested();

        var result = await _mediator.Send(updateResetPasswordCommandRequest, cancellationToken).ConfigureAwait(false);

        switch (result.Result)
        {
            // On success the audit notification is published before the refresh tokens are
            // deleted. If the deletion handler throws, the reset has already been audited but the
            // tokens remain and the caller gets no 200. If result.User is null, both notifications
            // carry a null user id.
            case ResetPasswordCommandResponse.ResultType.Success:
                // audit
                await _mediator.Publish(
                    new UpdateResetPasswordAuditNotification { AuditData = result, RequestUserId = result.User?.Id },
                    cancellationToken).ConfigureAwait(false);
                //remove all access tokens
                await _mediator.Publish(new DeleteRefreshTokensNotification { UserId = result.User?.Id },
                    cancellationToken).ConfigureAwait(false);
                return Ok(result);
            // The validation failures, and a spent or unknown reset token, share one 400 response.
            // Any other result value, including a new one, falls through to the throw and surfaces as a server error.
            case ResetPasswordCommandResponse.ResultType.FailedEmailInvalid:
            case ResetPasswordCommandResponse.ResultType.FailedPasswordInvalid:
            case ResetPasswordCommandResponse.ResultType.FailedPasswordTooCommon:
            case ResetPasswordCommandResponse.ResultType.FailedResetTokenInvalid:
                return BadRequest(result);
            default:
                throw new ArgumentOutOfRangeException(nameof(result.Result));
        }
    }
}
