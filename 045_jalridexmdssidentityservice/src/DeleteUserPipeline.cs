/*
 * Deletes one user on behalf of another through a fixed chain of mediator calls, and returns
 * either an error key and message or both user records. The guards run in order: self-deletion,
 * lookup of the target, lookup of the acting user, then the only-administrator check. Each guard
 * returns an Error response and stops the chain. A target still in the new state gets a processed,
 * not-activated event before the delete command runs. Both a failed and a successful delete
 * command are written to the user log, and the command's result decides which response is
 * returned.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

internal sealed class DeleteUserPipeline : IDeleteUserPipeline
{
    private readonly INewUserRequestHelper _newUserRequestHelper;
    private readonly IUserLogService _userLogService;
    private readonly IMediator _mediator;

    public DeleteUserPipeline(INewUserRequestHelper newUserRequestHelper, IUserLogService userLogService, IMediator mediator)
    {
        _newUserRequestHelper = newUserRequestHelper;
        _userLogService = userLogService;
        _mediator = mediator;
    }

    public async Task<DeleteUserPipelineResponse> Handle(DeleteUserPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // string.Equals here is an ordinal, case-sensitive comparison. It runs before any lookup,
        // so a self-deletion is refused without a single query.
        if (string.Equals(request.CurrentUserId, request.ToDeleteUserId))
        {
            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER",
                    "Failed to delete user. The currently logged user cannot be deleted");
        }

        var getUserToDeleteResponse = await _mediator.Send(new GetUserQueryRequest
        {
            Input = request.ToDeleteUserId,
            QueryToCall = QueryToCall.GetById
        }, cancellationToken);

        // Any non-success result from the lookup maps to the generic failure key. A successful
        // lookup that returns no user gets the more specific not-found key below.
        if (getUserToDeleteResponse.Result != HandlerResponse.ResultType.Success)
        {
            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED",
                    "Failed to delete user");
        }

        var removedUser = getUserToDeleteResponse.User;

        if (removedUser == null)
        {
            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED_USER_NOT_FOUND",
                    "Failed to delete user. User not found");
        }

        // The acting user is fetched so it can be given to the user log as the actor and returned
        // in CurrentUser on success.
        var getCurrentUserResponse = await _mediator.Send(new GetUserQueryRequest
        {
            Input = request.CurrentUserId,
            QueryToCall = QueryToCall.GetById
        }, cancellationToken);

        if (getCurrentUserResponse.Result != HandlerResponse.ResultType.Success && getCurrentUserResponse.User is null)
        {
            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED",
                    "Failed to delete user");
        }

        // Check if user is the only Administrator
        var isOnlyLocalAdminResponse = await _mediator.Send(new GetUserQueryRequest
        {
            Input = request.ToDeleteUserId,
            QueryToCall = QueryToCall.IsOnlyLocalAdmin
        }, cancellationToken);


        // Only a successful query that answers true blocks the deletion. If the check itself does
        // not succeed, the pipeline carries on to the delete.
        if (isOnlyLocalAdminResponse.Result == HandlerResponse.ResultType.Success && isOnlyLocalAdminResponse.IsOnlyLocalAdmin)
        {
            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED_ONLY_ADMIN",
                    "Failed to delete user. The only Administrator cannot be deleted");
        }

        // The event goes out before the delete command, so it is published whatever the command's
        // outcome. Users not in the new state get no event.
        if (removedUser.IsNewUser())
        {
            await PublishEvent(removedUser, request, cancellationToken);
        }

        var deleteUserCommandResponse = await _mediator.Send(new DeleteUserCommandRequest
        {
            ToDeleteUserId = request.ToDeleteUserId
        }, cancellationToken);


        if (deleteUserCommandResponse.Result != HandlerResponse.ResultType.Success)
        {
            // A failed command is still logged, with the failing command response, before the
            // generic error is returned.
            await CreateLogAction(deleteUserCommandResponse, removedUser, getCurrentUserResponse, cancellationToken);

            return DeleteUserPipelineResponse.CreateDeleteUserPipelineNotSuccessResponse(
                    HandlerResponse.ResultType.Error,
                    "REST_API_MSG_DELETE_USER_FAILED",
                    "Failed to delete user");
        }

        // Success is logged through the same helper, which receives the successful command
        // response.
        await CreateLogAction(deleteUserCommandResponse, removedUser, getCurrentUserResponse, cancellationToken);

        // Only this path fills RemovedUser and CurrentUser. CurrentUser is taken from the second
        // lookup as it came back.
        return new DeleteUserPipelineResponse
        {
            RemovedUser = removedUser,
            CurrentUser = getCurrentUserResponse.User,
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_DELETE_USER_SUCCESS",
            ResponseMessage = "Successfully deleted user"
        };
    }

    /// <summary>
    /// Tells of a processed, not activated request (the decline mail), because it is only called for users still in the new state.
    /// </summary>
    private async Task PublishEvent(User removedUser, DeleteUserPipelineRequest request, CancellationToken cancellationToken)
    {
        await _newUserRequestHelper.PublishNewUserEvent(
            userId: removedUser.Id,
            userFullName: removedUser.FullName,
            userEmail: removedUser.Email,
            userName: removedUser.UserName,
            isUserRequestProcessed: true,
            isUserAccountActivated: false,
            request.CurrentUserId,
            cancellationToken);
    }

    /// <summary>
    /// Logs a Remove action for the target, identified by its id and user name. The two trailing
    /// optional arguments are passed as null.
    /// </summary>
    private async Task CreateLogAction(HandlerResponse commandResponse, User removedUser, GetUserQueryResponse getCurrentUserResponse, CancellationToken cancellationToken)
    {
        await _userLogService.LogAction(
            UserLogAction.Remove,
            commandResponse,
            new UserInfo { UserId = removedUser.Id, UserName = removedUser.UserName },
            currentUser: getCurrentUserResponse.User,
            null,
            null,
            cancellationToken);
    }
}

/// <summary>
/// Both ids are required when the request is built. Handle compares them as plain strings.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class DeleteUserPipelineRequest : IRequest<DeleteUserPipelineResponse>
{
    public required string ToDeleteUserId { get; init; }
    public required string CurrentUserId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class DeleteUserPipelineResponse : HandlerResponse
{
    public User? CurrentUser { get; set; }
    public User? RemovedUser { get; set; }

    // It is important to keep this as a method with code inside because of ExcludeFromCodeCoverage 
    internal static DeleteUserPipelineResponse CreateDeleteUserPipelineNotSuccessResponse(ResultType result, string responseKey, string responseMessage)
    {
        // Leaves CurrentUser and RemovedUser null. Every caller in this class passes Error as the
        // result.
        return new DeleteUserPipelineResponse
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
