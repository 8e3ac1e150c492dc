using MediatR;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Handles the user deletion in the database
    ///     Also handles the reset token and api key deletion
    /// </summary>
    internal class DeleteUserCommandHandler : IRequestHandler<DeleteUserCommandRequest, DeleteUserCommandResponse>
    {
        private readonly IUserProvider _userProvider;
        private readonly IResetTokenProvider _resetTokenProvider;
        private readonly INewUserRequestHelper _newUserRequestHelper;
        private readonly IApiKeyProvider _apiKeyProvider;

        /// <summary>
        ///     Constructor for <see cref="DeleteUserCommandHandler" />
        /// </summary>
        /// <exception cref="ArgumentNullException">Throws exception if any of the dependencies are null</exception>
        /// <param name="userProvider">The user database provider</param>
        /// <param name="resetTokenProvider">The reset token database provider</param>
        /// <param name="newUserRequestHelper">The helper providing methods for new user requests</param>
        /// <param name="apiKeyProvider">The api key database provider</param>
        public DeleteUserCommandHandler(IUserProvider userProvider,
                                        IResetTokenProvider resetTokenProvider,
                                        INewUserRequestHelper newUserRequestHelper,
                                        IApiKeyProvider apiKeyProvider)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _resetTokenProvider = resetTokenProvider ?? throw new ArgumentNullException(nameof(resetTokenProvider));
            _newUserRequestHelper = newUserRequestHelper ?? throw new ArgumentNullException(nameof(newUserRequestHelper));
            _apiKeyProvider = apiKeyProvider ?? throw new ArgumentNullException(nameof(apiKeyProvider));
        }

        /// <summary>
        ///     Handles the delete user request
        /// </summary>
        /// <param name="request">The delete user data</param>
        /// <param name="cancellationToken">
        ///     Notifies the pipeline that it should cancel the operation / request (if it has not already been
        ///     completed).
        /// </param>
        /// <returns>
        ///     A <see cref="DeleteUserCommandResponse" /> which is serialized through the Rest Api and has details about
        ///     the result of the operation.
        /// </returns>
        /// <exception cref="OperationCanceledException">The Rest Api request has been cancelled by a cancellation request.</exception>
        public async Task<DeleteUserCommandResponse> Handle(DeleteUserCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Uses an ordinal comparison. If both ids are null they count as equal, and the
            // deletion is rejected.
            if (string.Equals(request.CurrentUserId, request.ToDeleteUserId))
            {
                return new DeleteUserCommandResponse
                {
                    Result = DeleteUserCommandResponse.ResultType.FailedCurrentUserIsTheSameAsTargetUser,
                    ResponseKey = "REST_API_MSG_DELETE_USER_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER",
                    ResponseMessage = "Failed to delete user. The currently logged user cannot be deleted"
                };
            }

            User userToDelete = await _userProvider.GetById(request.ToDeleteUserId, cancellationToken).ConfigureAwait(false);
            if (userToDelete == null)
            {
                return new DeleteUserCommandResponse
                {
                    Result = DeleteUserCommandResponse.ResultType.FailedUserNotFound,
                    ResponseKey = "REST_API_MSG_DELETE_USER_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "Failed to delete user. User not found"
                };
            }

            // Stops the deletion of the last admin. A non-admin never takes the database lookup.
            if (await IsTheOnlyAdmin(userToDelete, cancellationToken).ConfigureAwait(false))
            {
                return new DeleteUserCommandResponse
                {
                    Result = DeleteUserCommandResponse.ResultType.FailedOnlyAdmin,
                    ResponseKey = "REST_API_MSG_DELETE_USER_FAILED_ONLY_ADMIN",
                    ResponseMessage = "Failed to delete user. The only Administrator cannot be deleted"
                };
            }

            // For a user still marked as new, a deletion event is published before the record is
            // removed, while its name and e-mail are still available. If the delete below then
            // fails, the event has already gone out.
            if (userToDelete.IsNewUser())
            {
                await _newUserRequestHelper.PublishNewUserEvent(
                    userToDelete.Id,
                    userToDelete.FullName,
                    userToDelete.Email,
                    userToDelete.UserName,
                    isUserRequestProcessed: true,
                    isUserAccountActivated: false,
                    request.CurrentUserId,
                    cancellationToken).ConfigureAwait(false);
            }

            // If the delete reports false, the reset tokens and API keys are kept and the handler
            // returns Failed.
            if (!await _userProvider.Delete(userToDelete.Id, cancellationToken).ConfigureAwait(false))
            {
                return new DeleteUserCommandResponse
                {
                    Result = DeleteUserCommandResponse.ResultType.Failed,
                    ResponseKey = "REST_API_MSG_DELETE_USER_FAILED",
                    ResponseMessage = "Failed to delete user"
                };
            }

            // Runs only after a successful user delete. Because these two calls are not checked, a
            // failure here still ends in Success.
            await _resetTokenProvider.DeleteByUserId(userToDelete.Id, cancellationToken).ConfigureAwait(false);
            await _apiKeyProvider.DeleteByUserId(userToDelete.Id, cancellationToken).ConfigureAwait(false);

            return new DeleteUserCommandResponse
            {
                Result = DeleteUserCommandResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_DELETE_USER_SUCCESS",
                ResponseMessage = "Successfully deleted user",
                User = userToDelete
            };
        }

        /// <summary>
        ///     Checks if the user is the only admin left in the database
        ///     It is always false if the user is not an admin
        /// </summary>
        /// <param name="userToDelete"> Used for checking the user's role </param>
        /// <param name="cancellationToken">
        ///     Notifies the pipeline that it should cancel the operation / request (if it has not already been
        ///     completed).
        /// </param>
        /// <returns>
        ///     A <see cref="bool" /> which if true means that the user is the only admin left
        /// </returns>
        private async Task<bool> IsTheOnlyAdmin(User userToDelete, CancellationToken cancellationToken)
        {
            // The count includes the user being deleted, so exactly 1 means no other admin exists.
            // A count of 0 would not block the deletion.
            return userToDelete.Role == UserRole.Administrator &&
                   (await _userProvider.GetAllWithRole(UserRole.Administrator, cancellationToken).ConfigureAwait(false)).Count() == 1;
        }
    }
}
