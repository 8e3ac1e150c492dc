/*
 * Registers one new user account. It validates the registration parameters, asks the mediator
 * whether any user exists yet, picks a default role and tenant, builds the User, hashes a password
 * for local (non-SSO) accounts, and sends an add command. The answer to the "any user in db" query
 * is carried through the whole call. When the store is empty, the first account gets the
 * Administrator role, may inherit the provider's tenant, and afterwards receives a
 * SystemAdministrator role binding through the ABAC repository. Most failing steps return an Error
 * AddUserResponse with a response key instead of throwing. The success path re-reads the stored
 * user and its roles to build the returned DTO.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.identity.service
{
    internal sealed class AddUserPipeline : IAddUserPipeline
    {
        private readonly IMediator _mediator;
        private readonly IValidateUserHelper _validateUserHelper;
        private readonly IRegisterUserParametersValidator _registerUserParametersValidator;
        private readonly IAbacRepository _abacRepository;
        private readonly ITenantProvider _tenantProvider;

        public AddUserPipeline(IMediator mediator, IValidateUserHelper validateUserHelper, IRegisterUserParametersValidator registerUserParametersValidator, IAbacRepository abacRepository, ITenantProvider tenantProvider)
        {
            _mediator = mediator;
            _validateUserHelper = validateUserHelper;
            _registerUserParametersValidator = registerUserParametersValidator;
            _abacRepository = abacRepository;
            _tenantProvider = tenantProvider;
        }

        /// <summary>
        /// The order is fixed. Parameter validation runs before any database access. The
        /// user-existence query must come before role selection because it decides Administrator
        /// versus None. The password is hashed before the add command so the stored record already
        /// carries its hash.
        /// </summary>
        public async Task<AddUserResponse> Handle(AddUserPipelineRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ValidationResult validateNewUserResult = _registerUserParametersValidator.Validate(request.RegisterUserParameters);
            // Only the first validation error is reported: its Key becomes ResponseKey and its
            // Value the message. A request with several bad fields therefore shows one problem at
            // a time.
            if (validateNewUserResult.IsValid == false)
            {
                return new AddUserResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = validateNewUserResult.Errors.FirstOrDefault().Key,
                    ResponseMessage = validateNewUserResult.Errors.FirstOrDefault().Value
                };
            }

            // Input is empty because this query asks about the whole store, not one user. Its
            // answer is reused for role choice, tenant choice and the admin binding.
            var queryRequest = new GetUserQueryRequest { Input = string.Empty, QueryToCall = QueryToCall.IsAnyUserInDb };
            GetUserQueryResponse queryResponse = await _mediator.Send(queryRequest, cancellationToken);
            if (queryResponse.Result != HandlerResponse.ResultType.Success)
            {
                return CreateErrorResponse();
            }

            (bool success, AddUserResponse errorResponse, UserRole? role, string? tenantId) = GetNewUserDefaultRoleAndTenant(request, queryResponse);
            // A null role, or a blank tenant while multi-tenancy is on, stops the request.
            // Example: with MultiTenantEnabled true and users already present, a request without
            // TenantId keeps a blank tenant and ends here with the generic error, because only the
            // first user inherits the provider's tenant.
            if (!success || role == null || (string.IsNullOrWhiteSpace(tenantId) && EnvironmentVariable.MultiTenantEnabled))
            {
                // The helper's own error response is used only when it reported failure; the
                // null-role and missing-tenant cases get the generic create-failed error.
                return success ? CreateErrorResponse() : errorResponse;
            }

            User newUser = CreateUser((UserRole)role, request.RegisterUserParameters, tenantId);

            // A non-null result means local validation failed on name, email or common password.
            // SSO users skip that check and get no password hash.
            AddUserResponse? passwordError = await SetPasswordIfLocalUser(newUser, request, cancellationToken);
            if (passwordError != null)
            {
                return passwordError;
            }

            var addUserCommandRequest = new AddUserCommandRequest { UserToAdd = newUser };
            AddUserCommandResponse addUserResponse = await _mediator.Send(addUserCommandRequest, cancellationToken);

            if (addUserResponse.Result != HandlerResponse.ResultType.Success)
            {
                return CreateErrorResponse();
            }

            // Only the first account in an empty store gets the SystemAdministrator binding. It
            // runs after the add succeeds, so the binding refers to a stored user id.
            if (queryResponse.IsAnyUserInDb == false)
            {
                await AssignAdministratorRoleAsync(newUser.Id, cancellationToken);
            }

            // The response is built from a fresh GetById read rather than newUser, so it reflects
            // what was stored plus any roles now bound.
            return await BuildSuccessResponse(newUser.Id, cancellationToken);
        }

        /// <summary>
        /// Returns null both for SSO users and when the hash was set; only a validation failure
        /// yields a response. It mutates the passed user in place, so it must run before the add
        /// command is sent.
        /// </summary>
        private async Task<AddUserResponse?> SetPasswordIfLocalUser(User user, AddUserPipelineRequest request, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrWhiteSpace(request.RegisterUserParameters.SsoUserId))
            {
                return null;
            }

            AddUserResponse? userValidationError = await GetUserValidationErrorIfInvalid(_validateUserHelper, user, request, cancellationToken);
            if (userValidationError != null)
            {
                return userValidationError;
            }

            (byte[] passwordHash, byte[] passwordSalt) = PasswordHasher.HashPassword(request.RegisterUserParameters.Password, PasswordHashAlgorithm.Argon2id);
            user.PasswordHash = passwordHash;
            user.PasswordSalt = passwordSalt;
            user.PasswordHashAlgorithm = PasswordHashAlgorithm.Argon2id;

            return null;
        }

        /// <summary>
        /// If the just-added user cannot be read back, the call reports failure even though the add
        /// command succeeded.
        /// </summary>
        private async Task<AddUserResponse> BuildSuccessResponse(string userId, CancellationToken cancellationToken)
        {
            var userQueryRequest = new GetUserQueryRequest { Input = userId, QueryToCall = QueryToCall.GetById };
            GetUserQueryResponse userResult = await _mediator.Send(userQueryRequest, cancellationToken);

            if (userResult.Result != HandlerResponse.ResultType.Success || userResult.User == null)
            {
                return CreateErrorResponse();
            }

            var roles = await _abacRepository.GetUserRoles(userResult.User.Id, cancellationToken);
            return new AddUserResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_REGISTER_USER_SUCCESS",
                ResponseMessage = "Your account was successfully created",
                User = userResult.User.ToDto(roles)
            };
        }

        /// <summary>
        /// An empty store gives Administrator, otherwise None. AuthenticateUserPipeline refuses
        /// login for None. The tenant comes from the request, and only for the first user under
        /// multi-tenancy is a blank one replaced by the provider's TenantId. Example: empty store,
        /// multi-tenant on, blank TenantId gives Administrator with the provider tenant. A
        /// non-empty store with TenantId "x" gives None with "x".
        /// </summary>
        private (bool Success, AddUserResponse? ErrorResponse, UserRole? Role, string? TenantId) GetNewUserDefaultRoleAndTenant(AddUserPipelineRequest request, GetUserQueryResponse getIsAnyUserInDbResponse)
        {
            UserRole defaultUserRole = getIsAnyUserInDbResponse.IsAnyUserInDb == false
                ? UserRole.Administrator
                : UserRole.None;

            string? tenantId = request.RegisterUserParameters.TenantId;
            if (getIsAnyUserInDbResponse.IsAnyUserInDb == false &&
                EnvironmentVariable.MultiTenantEnabled &&
                string.IsNullOrWhiteSpace(tenantId))
            {
                tenantId = _tenantProvider.TenantId;
            }

            return (true, new AddUserResponse(), defaultUserRole, tenantId);
        }

        /// <summary>
        /// Guid.CreateVersion7 embeds a timestamp, so ids sort roughly by creation time. The login
        /// delay starts at zero and the failed-login date at DateTime.MinValue.
        /// </summary>
        private static User CreateUser(UserRole role, RegisterUserParameters userParameters, string? tenantId)
        {
            return new User
            {
                Id = Guid.CreateVersion7().ToString(),
                FullName = userParameters.FullName,
                UserName = userParameters.UserName,
                Email = userParameters.Email,

                IncrementalLoginDelay = TimeSpan.Zero,
                FailedLoginDate = DateTime.MinValue,
                Role = role,

                SsoUserId = userParameters.SsoUserId,
                TenantId = tenantId
            };
        }

        private static AddUserResponse CreateErrorResponse()
        {
            return new AddUserResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_REGISTER_FAILED_CANNOT_CREATE_USER",
                ResponseMessage = "Failed to add new user account. Please try again later"
            };
        }

        /// <summary>
        /// Errors other than cancellation are logged and swallowed, so a binding failure still
        /// leaves the user created and the overall call successful. A missing SystemAdministrator
        /// role skips the binding without logging. The binding has no expiry.
        /// </summary>
        private async Task AssignAdministratorRoleAsync(string userId, CancellationToken cancellationToken)
        {
            try
            {
                Role? systemAdministratorRole = await _abacRepository.GetRoleByName("SystemAdministrator", cancellationToken);
                if (systemAdministratorRole != null)
                {
                    RoleBinding roleBinding = new()
                    {
                        Id = Guid.NewGuid(),
                        UserId = userId,
                        RoleId = systemAdministratorRole.Id,
                        ExpiresAt = null,
                        CreatedAt = DateTime.UtcNow
                    };

                    await _abacRepository.AddRoleBinding(roleBinding, cancellationToken);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.Error(ex, "Failed to assign administrator role to user {UserId}", userId);
            }
        }

        /// <summary>
        /// Checks run in order: username, then email, then common password. The first hit is
        /// returned; for example, a taken username with a common password reports only the username
        /// error. Null means all checks passed.
        /// </summary>
        private static async Task<AddUserResponse?> GetUserValidationErrorIfInvalid(IValidateUserHelper validateUserHelper, User newUser, AddUserPipelineRequest request, CancellationToken cancellationToken)
        {
            if (await validateUserHelper.IsLocalUserNameUsed(newUser, cancellationToken))
            {
                return new AddUserResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_REGISTER_FAILED_USER_NAME_USED",
                    ResponseMessage = "This username has already been used"
                };
            }

            if (await validateUserHelper.IsLocalEmailUsed(newUser.Email, cancellationToken))
            {
                return new AddUserResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_REGISTER_FAILED_EMAIL_USED",
                    ResponseMessage = "This email address has already been used"
                };
            }

            return (await validateUserHelper.IsPasswordCommon(request.RegisterUserParameters.Password, cancellationToken))
                ? new AddUserResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_REGISTER_FAILED_PASSWORD_TOO_COMMON",
                    ResponseMessage = "The password you have provided is too easy to guess. Please enter a stronger password"
                }
                : null;
        }
    }
}
