/*
 * Registers a user by handing creation to the add-user pipeline, then announces a successful
 * creation as an unprocessed, not-activated new-user event. The registration is written to the
 * user log whatever the add result was. The add result's fields are then copied into a fresh
 * AddUserResponse for the caller.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

internal sealed class RegisterUserPipeline : IRegisterUserPipeline
{
    private readonly IAddUserPipeline _addUserPipeline;
    private readonly INewUserRequestHelper _newUserRequestHelper;
    private readonly IUserLogService _userLogService;

    public RegisterUserPipeline(IAddUserPipeline addUserPipeline, INewUserRequestHelper newUserRequestHelper, IUserLogService userLogService)
    {
        _addUserPipeline = addUserPipeline;
        _newUserRequestHelper = newUserRequestHelper;
        _userLogService = userLogService;
    }

    public async Task<AddUserResponse> Handle(RegisterUserPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The registration parameters are passed through unchanged, and any validation outcome
        // comes back in addUserResult.
        var addUserResult = await _addUserPipeline.Handle(new AddUserPipelineRequest { RegisterUserParameters = request.RegisterUserParameters }, cancellationToken);

        // user was created successfully - dispatch the event
        if (addUserResult is { Result: HandlerResponse.ResultType.Success, User: not null })
        {
            // The name, full name and email come from the request, not from the created user. The
            // acting-user slot gets an empty string, where DeleteUserPipeline passes the acting
            // user's id.
            await _newUserRequestHelper.PublishNewUserEvent(
                userId: addUserResult.User.Id,
                userFullName: request.RegisterUserParameters.FullName,
                userEmail: request.RegisterUserParameters.Email,
                userName: request.RegisterUserParameters.UserName,
                isUserRequestProcessed: false,
                isUserAccountActivated: false,
                "",
                cancellationToken);
        }

        // Logged on both success and failure. When no user was created, the log entry's user id
        // falls back to System.
        await _userLogService.LogAction(
            UserLogAction.Register,
            addUserResult,
            new UserInfo { UserId = addUserResult.User?.Id ?? "System", UserName = request.RegisterUserParameters.UserName },
            currentUser: null,
            updatedUserProperty: null,
            updateUserDataParameters: null,
            cancellationToken);

        // Copies result, key, message and user, so the caller sees exactly what the add pipeline
        // reported.
        return new AddUserResponse
        {
            Result = addUserResult.Result,
            ResponseKey = addUserResult.ResponseKey,
            ResponseMessage = addUserResult.ResponseMessage,
            User = addUserResult.User
        };
    }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class RegisterUserPipelineRequest : IRequest<AddUserResponse>
{
    internal required RegisterUserParameters RegisterUserParameters { get; init; }
}
