/*
 * Changes another user's role for the current user and reports expected failures as
 * UpdateUserRoleDto results with a key and message rather than as exceptions. The checks run in a
 * fixed order: a change to the caller's own role is refused first, then the target user must
 * exist, then the role string must parse. Only after all three pass is the role written. A
 * new-user event is then published if the target counts as a new user, and it carries the acting
 * user's id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class UpdateUserRoleCommand : IUpdateUserRoleCommand
    {
        private readonly INewUserRequestHelper _newUserRequestHelper;
        private readonly IUserProvider _userProvider;
        private readonly UpdateUserRoleParameters _updateUserRoleParameters;
        /// <summary>
        /// Id of the acting user. It is compared with the target id and passed on with the new-user
        /// event.
        /// </summary>
        private readonly string _currentUserId;

        public UpdateUserRoleCommand(
            string currentUserId,
            IUserProvider userProvider,
            UpdateUserRoleParameters updateUserRoleParameters,
            INewUserRequestHelper newUserRequestHelper)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _updateUserRoleParameters = updateUserRoleParameters ?? throw new ArgumentNullException(nameof(updateUserRoleParameters));
            _currentUserId = currentUserId ?? throw new ArgumentNullException(nameof(currentUserId));
            _newUserRequestHelper = newUserRequestHelper ?? throw new ArgumentNullException(nameof(newUserRequestHelper));
        }

        public async Task<UpdateUserRoleDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // string.Equals is ordinal and case-sensitive, so ids that differ only in case count
            // as different users. A null target id never matches, because the constructor rejects
            // a null current id.
            var currentUserIsTargetUser = string.Equals(_currentUserId, _updateUserRoleParameters.UserId);
            if (currentUserIsTargetUser)
            {
                // Cannot change role of the current user
                return new UpdateUserRoleDto
                {
                    Result = UpdateUserRoleDto.ResultType.FailedCurrentUserIsTheSameAsTargetUser,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER",
                    ResponseMessage = "Failed to update user role. The role of the currently logged user cannot be changed"
                };
            }

            // The lookup comes before role parsing, so a missing user is reported as
            // FailedUserNotFound even when the role string is also invalid.
            var user = await _userProvider.GetById(_updateUserRoleParameters.UserId, cancellationToken).ConfigureAwait(false);
            if (user == null)
            {
                // Target user does not exist
                return new UpdateUserRoleDto
                {
                    Result = UpdateUserRoleDto.ResultType.FailedUserNotFound,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_USER_NOT_FOUND",
                    ResponseMessage = "Failed to update user role. User does not exist"
                };
            }

            if (!EnumParser.TryParse<UserRole>(_updateUserRoleParameters.Role, out var userRoleParsed))
            {
                // Cannot parse user role because user role name does not match anything we have
                return new UpdateUserRoleDto
                {
                    Result = UpdateUserRoleDto.ResultType.FailedParsingError,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_FAILED_PARSING_ERROR",
                    ResponseMessage = "Failed to update user role. The role cannot be parsed"
                };
            }

            // The write goes through the user's stored id, and the role is the enum value parsed
            // above.
            await _userProvider.Update(user.Id, UserUpdateDefinitions.Role(userRoleParsed), cancellationToken).ConfigureAwait(false);

            // IsNewUser is evaluated on the record read before the role write.
            if (user.IsNewUser())
            {
                // Only publish event if the user is a new user
                await _newUserRequestHelper.PublishNewUserEvent(user.Id, user.FullName, user.Email, user.UserName,
                    true, true, _currentUserId, cancellationToken).ConfigureAwait(false);
            }

            // The returned User is the record fetched before the update.
            return new UpdateUserRoleDto
            {
                Result = UpdateUserRoleDto.ResultType.Success,
                ResponseKey = "REST_API_MSG_UPDATE_USER_ROLE_SUCCESS",
                ResponseMessage = "Successfully updated user role",
                User = user
            };
        }
    }
}
