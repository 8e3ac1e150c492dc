/*
 * Writes user-management audit entries. Each public method checks cancellation first, then logs
 * only when the operation reports Success and writes nothing otherwise. Create, role update and
 * delete pass both the affected user and the acting CurrentUser from AuditorBase. Profile update
 * and password reset pass only the affected user.
 */
using jalridex.mdcs.logging.client;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class UserAuditor : AuditorBase, IUserAuditor
    {
        /// <summary>
        /// Log sink for all user entries; non-null after construction.
        /// </summary>
        private readonly IUserLogService _userLogService;

        public UserAuditor(IUserLogService userLogService, Models.User currentUser) : base(currentUser)
        {
            _userLogService = userLogService ?? throw new ArgumentNullException(nameof(userLogService));
        }

        public async Task LogCreateUser(CreateUserDto result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (result.Result == CreateUserDto.ResultType.Success)
            {
                // Records the new user together with the acting user.
                await _userLogService.LogCreateUser(result.User, CurrentUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task LogUpdateUserRole(UpdateUserRoleDto result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (result.Result == UpdateUserRoleDto.ResultType.Success)
            {
                // The role change is logged from the user in the result, which carries the new
                // role.
                await _userLogService.LogUpdateUserRole(result.User, CurrentUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task LogUpdateUser(UpdateUserCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (result.Result == UpdateUserCommandResponse.ResultType.Success)
            {
                // No acting user is passed here, so the entry identifies only the updated user.
                await _userLogService.LogUpdateUser(result.User, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task LogDeleteUser(UserCleanupCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (result.Result == UserCleanupCommandResponse.ResultType.Success)
            {
                // Deletion arrives as a cleanup command result and is written through
                // LogRemoveUser.
                await _userLogService.LogRemoveUser(result.User, CurrentUser, cancellationToken).ConfigureAwait(false);
            }
        }

        public async Task LogResetUserPassword(ResetPasswordCommandResponse result, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (result.Result == ResetPasswordCommandResponse.ResultType.Success)
            {
                // As with profile updates, only the affected user is passed.
                await _userLogService.LogResetUserPassword(result.User, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
