/*
 * Creates a user on behalf of an acting user. It resolves the acting user, runs AddUserPipeline
 * with the supplied parameters, applies the requested role through an update-role command, and
 * logs the outcome through the user log service. The role is a separate second step because
 * AddUserPipeline itself assigns only Administrator or None. Once the add has run, its result or
 * the role step's result is logged and returned, whether success or error.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service
{
    internal sealed class CreateUserPipeline : ICreateUserPipeline
    {
        private readonly IAddUserPipeline _addUserPipeline;
        private readonly IUserLogService _userLogService;
        private readonly IMediator _mediator;

        public CreateUserPipeline(IAddUserPipeline addUserPipeline, IUserLogService userLogService, IMediator mediator)
        {
            _addUserPipeline = addUserPipeline;
            _userLogService = userLogService;
            _mediator = mediator;
        }

        public async Task<AddUserResponse> Handle(CreateUserPipelineRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            User? currentUser = null;

            // The acting user is looked up only for non-SSO creations; with an SsoUserId set, null
            // is passed to the log as the acting user.
            if (string.IsNullOrWhiteSpace(request.CreateParameters.SsoUserId))
            {
                var getCurrentUserQueryRequest = new GetUserQueryRequest { Input = request.CurrentUserId, QueryToCall = QueryToCall.GetById };
                GetUserQueryResponse getCurrentUserQueryResult = await _mediator.Send(getCurrentUserQueryRequest, cancellationToken);

                // A failed lookup returns its own result, key and message, and stops before any
                // user is created or logged.
                if (getCurrentUserQueryResult.Result != HandlerResponse.ResultType.Success)
                {
                    return new AddUserResponse
                    {
                        Result = getCurrentUserQueryResult.Result,
                        ResponseKey = getCurrentUserQueryResult.ResponseKey,
                        ResponseMessage = getCurrentUserQueryResult.ResponseMessage
                    };
                }
                currentUser = getCurrentUserQueryResult.User;
            }

            var addUserPipelineRequest = new AddUserPipelineRequest { RegisterUserParameters = request.CreateParameters };
            var addUserResult = await _addUserPipeline.Handle(addUserPipelineRequest, cancellationToken);

            // The role update runs only when the add succeeded and returned a user; otherwise the
            // add result passes through unchanged.
            if (addUserResult != null
                && addUserResult.Result == HandlerResponse.ResultType.Success
                && addUserResult.User != null)
            {
                // The returned response now reflects the role update, not the add. On failure it
                // carries the update's result, key and message, even though the account was
                // already added.
                addUserResult = await UpdateRole(request.CurrentUserId, addUserResult.User.Id, request.CreateParameters.Role, cancellationToken);
            }

            await _userLogService.LogAction(
                UserLogAction.Create,
                addUserResult,
                new UserInfo { UserId = addUserResult.User?.Id ?? "System", UserName = request.CreateParameters.UserName },
                currentUser,
                cancellationToken: cancellationToken
            );

            return addUserResult!;
        }

        /// <summary>
        /// Passes the acting user's id together with the new user's id and the role. On success it
        /// returns a create-specific key and the updated user DTO.
        /// </summary>
        private async Task<AddUserResponse> UpdateRole(string currentUserId, string createdUserId, UserRole userRole, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            UpdateUserPipelineResponse updateRoleResult = await _mediator.Send(new UpdateUserRoleCommandRequest
            {
                CurrentUserId = currentUserId,
                UserId = createdUserId,
                UserRole = userRole
            }, cancellationToken);

            if (updateRoleResult.Result != HandlerResponse.ResultType.Success || updateRoleResult.UpdatedUser == null)
            {
                return new AddUserResponse
                {
                    Result = updateRoleResult.Result,
                    ResponseKey = updateRoleResult.ResponseKey,
                    ResponseMessage = updateRoleResult.ResponseMessage
                };
            }

            return new AddUserResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_ADD_NEW_USER_SUCCESS",
                ResponseMessage = "New user account was successfully created",
                User = updateRoleResult.UpdatedUser
            };
        }
    }
}
