/*
 * Applies one change to a user account, picked by the request's update type, by sending MediatR
 * queries and commands. Handle loads the calling user by CurrentUserId and then hands off to one
 * Process method. Role changes go through an only-administrator check and publish a new-user
 * event. Data changes run the email, password, full name and account-security steps in that order
 * through UpdateChangedUserData. Each data step logs its attempt whether it succeeds or fails, and
 * publishes an UpdatedUserNotification only on success. Validation and lookup failures come back
 * as UpdateUserPipelineResponse values with a response key and message, not as exceptions.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Holds no per-request state beyond its injected services. Every step reads only from the request
/// and from users fetched through the mediator, so one instance can serve calls one after another
/// without any data carrying over.
/// </summary>
internal sealed class UpdateUserPipeline(
    INewUserRequestHelper newUserRequestHelper,
    IMediator mediator,
    IUserLogService userLogService,
    IValidateUserHelper validateUserHelper,
    IUpdateUserDataParametersValidator updateUserDataParametersValidator,
    IUpdateUserRoleParametersValidator updateUserRoleParametersValidator)
    : IUpdateUserPipeline
{
    public async Task<UpdateUserPipelineResponse> Handle(UpdateUserPipelineRequest request,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked before the first query, so a request that is already cancelled
        // does no lookups.
        cancellationToken.ThrowIfCancellationRequested();

        // The caller is resolved first, and every branch below receives this User as the acting
        // account.
        var id = request.CurrentUserId;
        var findUserResponse =
            await mediator.Send(
                new GetUserQueryRequest { Input = id, QueryToCall = QueryToCall.GetById }, cancellationToken);

        // A failed query and a null user both produce NotFound with the generic error key, so the
        // caller cannot tell which of the two happened.
        if (findUserResponse.Result != HandlerResponse.ResultType.Success || findUserResponse.User == null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        // AccountSecurity goes to the same handler as UserData; inside it,
        // TryUpdateAccountSecurity acts only when both login-delay fields are set. Any other enum
        // value gives Error with no key or message.
        var response = request.Type switch
        {
            UpdateUserPipelineRequest.UpdateType.UserRole => await ProcessUpdateUserRoleRequest(request,
                findUserResponse.User, cancellationToken),
            UpdateUserPipelineRequest.UpdateType.UserData => await ProcessUpdateUserDataRequest(request,
                findUserResponse.User, cancellationToken),
            UpdateUserPipelineRequest.UpdateType.ResetPassword => await ProcessResetPasswordDataRequest(request,
                findUserResponse.User, cancellationToken),
            UpdateUserPipelineRequest.UpdateType.AccountSecurity => await ProcessUpdateUserDataRequest(request,
                findUserResponse.User, cancellationToken),
            UpdateUserPipelineRequest.UpdateType.SsoUserData => await ProcessUpdateSsoUserDataRequest(request,
                findUserResponse.User, cancellationToken),
            UpdateUserPipelineRequest.UpdateType.SsoUserRole => await ProcessUpdateSsoUserRoleRequest(request,
                findUserResponse.User, cancellationToken),
            _ => new UpdateUserPipelineResponse { Result = HandlerResponse.ResultType.Error }
        };

        return response;
    }


    // ---------------------------------------------------------------------------
    // RESET PASSWORD
    // ---------------------------------------------------------------------------
    private async Task<UpdateUserPipelineResponse> ProcessResetPasswordDataRequest(UpdateUserPipelineRequest request,
        User user,
        CancellationToken cancellationToken)
    {
        // No length, common-password or current-password check is made on this path; the new
        // password goes straight to the reset command.
        cancellationToken.ThrowIfCancellationRequested();
        var cmd = new ResetUserPasswordCommandRequest
        {
            User = user,
            NewPassword = request.UpdateParameters.NewPassword
        };
        // The user passed in is the caller loaded by Handle, so this path resets the caller's own
        // password, not the account named in UpdateParameters.UserId.
        var response = await mediator.Send(cmd, cancellationToken);
        // The notification is published only after a successful reset, and the command's response
        // is returned unchanged either way.
        if (response.Result == HandlerResponse.ResultType.Success)
        {
            await PublishUpdatedUserNotification(user, UpdatedUserProperty.Password, cancellationToken);
        }

        return response;
    }

    
    // ---------------------------------------------------------------------------
    // UPDATE USER ROLE
    // ---------------------------------------------------------------------------
    private UpdateUserPipelineResponse? CheckForErrors(UpdateUserRoleParameters updateRoleParams)
    {
        var validationResult = updateUserRoleParametersValidator.Validate(updateRoleParams);
        if (!validationResult.IsValid)
        {
            // I am interested only in the first error
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = validationResult.Errors.FirstOrDefault().Key,
                ResponseMessage = validationResult.Errors.FirstOrDefault().Value
            };
        }

        // UserId is checked after the validator, so a validator error wins over the missing-id
        // error when both apply.
        if (updateRoleParams.UserId is null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        // Null means the parameters passed, and ProcessUpdateUserRoleRequest treats it as
        // permission to go on.
        return null;
    }

    private async Task<UpdateUserPipelineResponse> ProcessUpdateUserRoleRequest(UpdateUserPipelineRequest request,
        User requestUser, CancellationToken cancellationToken)
    {
        // The role parameters are built from the shared UpdateParameters. CheckForErrors
        // guarantees that UserId is non-null before the null-forgiving uses below.
        var updateRoleParams = new UpdateUserRoleParameters(request.UpdateParameters);
        var validationError = CheckForErrors(updateRoleParams);
        if (validationError is not null)
        {
            return validationError;
        }

        // The only-admin check runs on the target account, not the caller, so nobody can change
        // the role of the last local administrator, that administrator included.
        var isOnlyLocalAdminResponse =
            await mediator.Send(new GetUserQueryRequest
            {
                Input = updateRoleParams.UserId!,
                QueryToCall = QueryToCall.IsOnlyLocalAdmin
            }, cancellationToken);

        if (isOnlyLocalAdminResponse.IsOnlyLocalAdmin)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_ONLY_ADMIN",
                ResponseMessage = "Failed to update user role. The role of the only Administrator cannot be changed"
            };
        }

        // The command carries both the caller's id and the target id. Its response is returned
        // as-is, so the success key and message come from the command handler.
        var updateRoleResponse = await mediator.Send(new UpdateUserRoleCommandRequest
        {
            CurrentUserId = requestUser.Id,
            UserId = updateRoleParams.UserId!,
            UserRole = updateRoleParams.UserRole
        }, cancellationToken);
        if (updateRoleResponse.Result == HandlerResponse.ResultType.Success &&
            updateRoleResponse.UpdatedUser != null)
        {
            // On success, a new-user event is published for the updated account with the caller's
            // id as the acting user; both flags are passed as true.
            await newUserRequestHelper.PublishNewUserEvent(
                updateRoleResponse.UpdatedUser.Id,
                updateRoleResponse.UpdatedUser.FullName,
                updateRoleResponse.UpdatedUser.Email,
                updateRoleResponse.UpdatedUser.UserName,
                true,
                true,
                requestUser.Id,
                cancellationToken);
        }


        return updateRoleResponse;
    }

    // ---------------------------------------------------------------------------
    // UPDATE USER DATA
    // ---------------------------------------------------------------------------
    private async Task<UpdateUserPipelineResponse> ProcessUpdateUserDataRequest(UpdateUserPipelineRequest request,
        User requestUser, CancellationToken cancellationToken)
    {
        // The same UpdateUserDataParameters object is used for validation, for every update step
        // and for every log entry below.
        var userUpdateData = new UpdateUserDataParameters(request.UpdateParameters);
        var validationResult = updateUserDataParametersValidator.Validate(userUpdateData);
        if (!validationResult.IsValid)
        {
            // I am interested only in the first error
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = validationResult.Errors.FirstOrDefault().Key,
                ResponseMessage = validationResult.Errors.FirstOrDefault().Value
            };
        }

        // The null check reads the raw UpdateParameters and runs only after the validator has
        // passed.
        if (request.UpdateParameters.UserId is null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }

        // The target account is fetched separately from the caller. Because CanUpdateUserData
        // allows only self-updates, an allowed request loads the same record twice.
        var userResponse = await mediator.Send<GetUserQueryResponse>(
            new GetUserQueryRequest() { QueryToCall = QueryToCall.GetById, Input = request.UpdateParameters.UserId! },
            cancellationToken);

        // A missing target gets the account-error key rather than the generic error used for a
        // missing id.
        if (userResponse.Result != HandlerResponse.ResultType.Success || userResponse.User is null)
        {
            return new UpdateUserPipelineResponse
            {
                ResponseKey = "REST_API_MSG_ACCOUNT_ERROR",
                ResponseMessage = "There is an issue with this account.",
                Result = HandlerResponse.ResultType.Error
            };
        }

        var user = userResponse.User;

        // The user tries to update other user's data
        if (!CanUpdateUserData(user, requestUser))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_NOT_ENOUGH_PERMISSIONS",
                ResponseMessage = "You don't have enough permissions to update this account"
            };
        }

        // isSsoUser is false on this path, and TryUpdateEmail passes it on to the email command.
        var response = await UpdateChangedUserData(userUpdateData, user, requestUser, false, cancellationToken);

        return response;
    }

    private async Task<UpdateUserPipelineResponse> ProcessUpdateSsoUserDataRequest(UpdateUserPipelineRequest request,
        User requestUser, CancellationToken cancellationToken)
    {
        // Unlike ProcessUpdateUserDataRequest, this path applies no parameter validator and no
        // CanUpdateUserData check; it needs only a non-null UserId and an existing target.
        var userUpdateData = new UpdateUserDataParameters(request.UpdateParameters);

        if (request.UpdateParameters.UserId is null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED"
            };
        }


        var userResponse = await mediator.Send<GetUserQueryResponse>(
            new GetUserQueryRequest() { Input = request.UpdateParameters.UserId, QueryToCall = QueryToCall.GetById },
            cancellationToken);

        if (userResponse.Result != HandlerResponse.ResultType.Success || userResponse.User is null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ACCOUNT_ERROR",
                ResponseMessage = "There is an issue with this account."
            };
        }

        var user = userResponse.User;
        // isSsoUser true reaches only the email command; the password, name and account-security
        // steps run the same way as for local users.
        var response = await UpdateChangedUserData(userUpdateData, user, requestUser, true, cancellationToken);
        return response;
    }

    private async Task<UpdateUserPipelineResponse> ProcessUpdateSsoUserRoleRequest(UpdateUserPipelineRequest request,
        User requestUser, CancellationToken cancellationToken)
    {
        // A target id and a role value are both required, and either one missing gives the generic
        // error rather than a validation message.
        if (request.UpdateParameters.UserId is null || !request.UpdateParameters.Role.HasValue)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        var userResponse = await mediator.Send<GetUserQueryResponse>(
            new GetUserQueryRequest() { Input = request.UpdateParameters.UserId, QueryToCall = QueryToCall.GetById },
            cancellationToken);
        if (userResponse.Result != HandlerResponse.ResultType.Success || userResponse.User is null)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ACCOUNT_ERROR",
                ResponseMessage = "There is an issue with this account."
            };
        }

        // The command's CurrentUserId is the literal "System", while the event published below
        // still names the calling user as the acting user.
        var updateRoleResponse = await mediator.Send(new UpdateUserRoleCommandRequest
        {
            CurrentUserId = "System",
            UserId = request.UpdateParameters.UserId,
            UserRole = request.UpdateParameters.Role!.Value
        }, cancellationToken);
        if (updateRoleResponse.Result == HandlerResponse.ResultType.Success &&
            updateRoleResponse.UpdatedUser != null)
        {
            await newUserRequestHelper.PublishNewUserEvent(
                updateRoleResponse.UpdatedUser.Id,
                updateRoleResponse.UpdatedUser.FullName,
                updateRoleResponse.UpdatedUser.Email,
                updateRoleResponse.UpdatedUser.UserName,
                true,
                true,
                requestUser.Id,
                cancellationToken);
        }
        
        // When the command returns no updated user, the log entry falls back to UserId "System"
        // and an empty user name.
        var username = (updateRoleResponse.UpdatedUser != null ? updateRoleResponse.UpdatedUser.UserName : "");
        // Unlike ProcessUpdateUserRoleRequest, this path logs the attempt whether the role change
        // succeeded or failed.
        await userLogService.LogAction(
            UserLogAction.UpdateRole,
            updateRoleResponse,
            new UserInfo { UserId = updateRoleResponse.UpdatedUser?.Id ?? "System", UserName = username },
            requestUser,
            UpdatedUserProperty.Role,
            new UpdateUserDataParameters(request.UpdateParameters),
            cancellationToken);
        

        return updateRoleResponse;
    }

    private async Task<UpdateUserPipelineResponse> UpdateChangedUserData(UpdateUserDataParameters userUpdateData,
        User user, User requestUser, bool isSsoUser,
        CancellationToken cancellationToken = default)
    {
        UserDto? finalUserDto = null; // Track the latest updated version
        // The steps run as email, password, full name, account security. The first step that
        // returns a response ends the sequence with that response, and this method does not undo
        // changes already made by earlier steps.
        var (emailUpdateResponse, emailUserDto) =
            await TryUpdateEmail(userUpdateData, user, requestUser, isSsoUser, cancellationToken);
        if (emailUpdateResponse != null)
        {
            return emailUpdateResponse;
        }

        // Each successful step that returns a DTO replaces the tracked one, and a skipped step
        // returns null and keeps the previous DTO. For example, if email and full name both
        // change, the full-name DTO is kept.
        finalUserDto = emailUserDto ?? finalUserDto;

        var (updatePasswordResponse, passwordUserDto) = await CheckAndUpdatePassword(userUpdateData, user,
            requestUser,
            cancellationToken);
        if (updatePasswordResponse != null)
        {
            return updatePasswordResponse;
        }

        finalUserDto = passwordUserDto ?? finalUserDto;

        var (nameUpdateResponse, nameUserDto) =
            await TryUpdateFullName(userUpdateData, user, requestUser, cancellationToken);
        if (nameUpdateResponse != null)
        {
            return nameUpdateResponse;
        }

        finalUserDto = nameUserDto ?? finalUserDto;

        var (accountSecurityResponse, securityUserDto) = await TryUpdateAccountSecurity(userUpdateData, user,
            requestUser, cancellationToken);
        if (accountSecurityResponse != null)
        {
            return accountSecurityResponse;
        }

        finalUserDto = securityUserDto ?? finalUserDto;


        // If every step was skipped, the result is still Success, with the loaded user converted
        // through ToDto.
        return new UpdateUserPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_UPDATE_USER_SUCCESS",
            ResponseMessage = "Successfully updated account information",
            UpdatedUser = finalUserDto ?? user.ToDto()
        };
    }

    /// <summary>
    /// Step convention shared by the four Try/Check methods: a non-null response means stop and
    /// return it, (null, null) means the step did not apply, and (null, dto) means it succeeded.
    /// </summary>
    private async Task<(UpdateUserPipelineResponse? response, UserDto? userDto)> TryUpdateEmail(
        UpdateUserDataParameters userUpdateData, User user, User requestUser, bool isSsoUser, CancellationToken cancellationToken)
    {
        // A blank or whitespace email means no email change was asked for, which also meets the
        // precondition of UpdateEmail.
        if (string.IsNullOrWhiteSpace(userUpdateData.Email))
        {
            return (null, null);
        }

        var response = await UpdateEmail(user, userUpdateData, isSsoUser, cancellationToken);

        // The attempt is logged before the result is checked, so failed email changes are recorded
        // too.
        await userLogService.LogAction(
            UserLogAction.Update,
            response,
            new UserInfo { UserId = user.Id, UserName = user.UserName },
            requestUser,
            UpdatedUserProperty.Email,
            userUpdateData,
            cancellationToken
        );

        if (response.Result != HandlerResponse.ResultType.Success)
        {
            return (response, null);
        }

        await PublishUpdatedUserNotification(user, UpdatedUserProperty.Email, cancellationToken);
        return (null, response.UpdatedUser);
    }

    private async Task<(UpdateUserPipelineResponse? response, UserDto? userDto)> TryUpdateFullName(
        UpdateUserDataParameters userUpdateData, User user, User requestUser,
        CancellationToken cancellationToken)
    {
        // A blank full name skips this step, which also meets the precondition of UpdateFullName.
        if (string.IsNullOrWhiteSpace(userUpdateData.FullName))
        {
            return (null, null);
        }

        var response = await UpdateFullName(user, userUpdateData, cancellationToken);

        await userLogService.LogAction(
            UserLogAction.Update,
            response,
            new UserInfo { UserId = user.Id, UserName = user.UserName },
            requestUser,
            UpdatedUserProperty.FullName,
            userUpdateData,
            cancellationToken
        );

        // As with email, the log entry above is written before this check, so a failed name change
        // is still recorded.
        if (response.Result != HandlerResponse.ResultType.Success)
        {
            return (response, null);
        }

        await PublishUpdatedUserNotification(user, UpdatedUserProperty.FullName, cancellationToken);
        return (null, response.UpdatedUser);
    }

    private async Task<(UpdateUserPipelineResponse? response, UserDto? userDto)> TryUpdateAccountSecurity(
        UpdateUserDataParameters userUpdateData, User user,
        User requestUser, CancellationToken cancellationToken)
    {
        // IncrementalLoginDelay and FailedLoginDate must both be present. If only one is supplied,
        // the step is skipped without error.
        if (userUpdateData.IncrementalLoginDelay == null ||
            userUpdateData.FailedLoginDate == null)
        {
            return (null, null);
        }

        var response = await mediator.Send(
            new UpdateUserAccountSecurityCommandRequest
            {
                UserToUpdate = user,
                IncrementalLoginDelay = userUpdateData.IncrementalLoginDelay.Value,
                FailedLoginDate = userUpdateData.FailedLoginDate.Value
            },
            cancellationToken);

        await userLogService.LogAction(
            UserLogAction.Update,
            response,
            new UserInfo { UserId = user.Id, UserName = user.UserName },
            requestUser,
            UpdatedUserProperty.AccountSecurity,
            userUpdateData,
            cancellationToken
        );

        if (response.Result != HandlerResponse.ResultType.Success)
        {
            return (response, null);
        }

        // The AccountSecurity notification is published only after the command and its log entry,
        // and only on success.
        await PublishUpdatedUserNotification(user, UpdatedUserProperty.AccountSecurity, cancellationToken);
        return (null, response.UpdatedUser);
    }



    private async Task<(UpdateUserPipelineResponse? response, UserDto? userDto)> CheckAndUpdatePassword(
    UpdateUserDataParameters userUpdateData,
    User user,
    User requestUser,
    CancellationToken cancellationToken = default)
    {
        // With no new password this step is skipped, and a CurrentPassword supplied on its own
        // changes nothing.
        if (!string.IsNullOrWhiteSpace(userUpdateData.NewPassword))
        {
            // The pre-checks run before any command, so a password they reject never reaches the
            // command or the user log.
            var updatePasswordError =
                await ValidateUpdatePasswordError(userUpdateData.CurrentPassword, userUpdateData.NewPassword!, user,
                    cancellationToken);
            if (updatePasswordError != null)
            {
                return (updatePasswordError, null);
            }

            var updateUserCommandResponse = await mediator.Send(new UpdateUserPasswordCommandRequest
            {
                User = user,
                CurrentPassword = userUpdateData.CurrentPassword,
                NewPassword = userUpdateData.NewPassword!
            }, cancellationToken);

            // Log the attempt and wait for completion
            await userLogService.LogAction(
                UserLogAction.Update,
                updateUserCommandResponse,
                new UserInfo { UserId = user.Id, UserName = user.UserName },
                requestUser,
                UpdatedUserProperty.Password,
                userUpdateData,
                cancellationToken
            );

            if (updateUserCommandResponse.Result != HandlerResponse.ResultType.Success)
            {
                return (updateUserCommandResponse, null);
            }

            // The notification follows the log entry, so a recorded success is never left without
            // a published event.
            await PublishUpdatedUserNotification(user, UpdatedUserProperty.Password, cancellationToken);

            // If we've made it this far, return success
            return (null, updateUserCommandResponse.UpdatedUser);
        }

        return (null, null);
    }

    private async Task<UpdateUserPipelineResponse?> ValidateUpdatePasswordError(string currentPassword,
        string newPassword, User user,
        CancellationToken cancellationToken)
    {
        // Both passwords must be at least 12 characters. For example, an 11-character current
        // password fails here with the min-char key even if the new password is long, before the
        // stored hash is checked.
        if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 12 ||
            string.IsNullOrWhiteSpace(currentPassword) || currentPassword.Length < 12)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_PASSWORD_MIN_CHAR",
                ResponseMessage = "Password must be at least 12 characters long"
            };
        }

        // string.Equals compares ordinally and is case-sensitive, so "Password1234" and
        // "password1234" count as different.
        if (currentPassword.Equals(newPassword))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_NEW_PASSWORD_MATCHED_OLD_PASSWORD",
                ResponseMessage = "Failed to update account information. New password matches the old one"
            };
        }

        // Commonness is checked before the current password is verified, so a common new password
        // is reported even when the current one is wrong.
        var isPasswordCommon = await validateUserHelper.IsPasswordCommon(newPassword, cancellationToken);
        if (isPasswordCommon)
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_PASSWORD_TOO_COMMON",
                ResponseMessage = "Failed to update account information. The password you have provided is too easy to guess. Please enter a stronger password"
            };
        }

        // A stored hash with no recorded algorithm is verified as Scrypt.
        if (!PasswordHasher.VerifyHash(currentPassword, user.PasswordHash, user.PasswordSalt,
                user.PasswordHashAlgorithm ?? PasswordHashAlgorithm.Scrypt))
        {
            return new UpdateUserPipelineResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_INVALID_PASSWORD",
                ResponseMessage = "Invalid password."
            };
        }

        return null;
    }

    // Check if the user is trying to update his own information
    // SuperAccount can't update his data
    // BuiltInAccount can't update his data, with the exception of the password
    private static bool CanUpdateUserData(User userToUpdate, User requestUser)
    {
        // Only self-updates pass: the ids must be equal under ordinal comparison. A caller in
        // either SSO administrator role is refused even on their own account, and no other role is
        // checked here.
        return string.Equals(requestUser.Id, userToUpdate.Id) &&
               requestUser.Role != UserRole.SsoAdministrator &&
               requestUser.Role != UserRole.SsoReadOnlyAdministrator;
    }

    // This should only be used if the given email is not null or empty
    private async Task<UpdateUserPipelineResponse> UpdateEmail(User user,
        UpdateUserDataParameters userDataParameters, bool isSsoUser, CancellationToken cancellationToken)
    {
        // The current password is passed on to the command. Nothing in this class verifies it for
        // an email change.
        var updateEmailCmd = new UpdateUserEmailCommandRequest
        {
            User = user,
            CurrentPassword = userDataParameters.CurrentPassword,
            NewEmail = userDataParameters.Email!,
            IsSsoUser = isSsoUser
        };

        var updateEmailCmdResponse =
            await mediator.Send(updateEmailCmd, cancellationToken);
        return updateEmailCmdResponse;
    }

    // This should only be used if the given full name is not null or empty
    private async Task<UpdateUserPipelineResponse> UpdateFullName(User user,
        UpdateUserDataParameters userDataParameters,
        CancellationToken cancellationToken)
    {
        // The null-forgiving FullName relies on TryUpdateFullName having already rejected blank
        // names.
        var updateFullNameCmd = new UpdateUserFullNameCommandRequest
        {
            User = user,
            NewFullName = userDataParameters.FullName!
        };
        var updateFullNameCmdResponse =
            await mediator.Send(updateFullNameCmd, cancellationToken);
        return updateFullNameCmdResponse;
    }

    private async Task PublishUpdatedUserNotification(User user, UpdatedUserProperty updatedUserProperty,
        CancellationToken cancellationToken)
    {
        // Publish sends the notification to every registered handler for its type. The id, name
        // and email come from the User object passed in, not from the DTO the command returned.
        await mediator.Publish(new UpdatedUserNotification
        {
            UserId = user.Id,
            UserName = user.UserName,
            UpdatedUserProperty = updatedUserProperty,
            EmailAddressToUse = user.Email
        }, cancellationToken);
    }
}
