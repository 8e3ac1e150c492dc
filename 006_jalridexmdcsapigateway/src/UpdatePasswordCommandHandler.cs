using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Handler for password type requests
    ///     Uses the validate user helper for password hashing
    /// </summary>
    internal class UpdatePasswordCommandHandler : IRequestHandler<UpdatePasswordCommandRequest, UpdateUserCommandResponse>
    {
        /// <summary>
        ///     Determines if the password is common
        /// </summary>
        private readonly IValidateUserHelper _validateUserHelper;

        /// <summary>
        /// Executes queries in the database
        /// </summary>
        private readonly IUserProvider _userProvider;

        /// <summary>
        /// Constructor for <see cref="UpdatePasswordCommandHandler"/>
        /// </summary>
        /// <param name="validateUserHelper">Checks if password is common or not</param>
        /// <param name="userProvider">Database provider for user collection</param>
        public UpdatePasswordCommandHandler(IValidateUserHelper validateUserHelper, IUserProvider userProvider)
        {
            _validateUserHelper = validateUserHelper ?? throw new ArgumentNullException(nameof(validateUserHelper));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        }

        /// <summary>
        ///     Handles a password type <see cref="UpdateUserCommandRequest" /> through this pipeline.
        /// </summary>
        /// <param name="request">The update user request.</param>
        /// <param name="cancellationToken">
        ///     Notifies the pipeline that it should cancel the operation / request (if it has not already been
        ///     completed).
        /// </param>
        /// <returns>
        ///     A <see cref="RestResponse" /> which is serialized through the Rest Api and has details about
        ///     the result of the operation.
        /// </returns>
        /// <exception cref="OperationCanceledException">The Rest Api request has been cancelled by a cancellation request.</exception>
        public async Task<UpdateUserCommandResponse> Handle(UpdatePasswordCommandRequest request, CancellationToken cancellationToken)
        {
            // The checks run from cheapest to costliest: same as the old password, then a common
            // password, then verifying the current password and writing. The hash is computed only
            // when the write is about to happen.
            cancellationToken.ThrowIfCancellationRequested();

            // This compares plain text and is case-sensitive. It throws if CurrentPassword is
            // null.
            if(request.CurrentPassword.Equals(request.NewPassword))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedPasswordInvalid,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_NEW_PASSWORD_MATCHED_OLD_PASSWORD",
                    ResponseMessage = "Failed to update account information. New password matches the old one",
                    User = request.User
                };
            }

            if (await _validateUserHelper.IsPasswordCommon(request.NewPassword, cancellationToken).ConfigureAwait(false))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedPasswordInvalid,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_PASSWORD_TOO_COMMON",
                    ResponseMessage = "Failed to update account information. The password you have provided is too easy to guess. Please enter a stronger password",
                    User = request.User
                };
            }
            
            // https://csrc.nist.gov/publications/detail/sp/800-63b/final
            // If the user has multi factor authentication enabled (optional), a secondary authentication step may also be required
            if (!_validateUserHelper.VerifyPasswordHash(request.CurrentPassword, request.User.PasswordHash, request.User.PasswordSalt) ||
                !await UpdateUserPassword(request.User.Id, request.NewPassword, cancellationToken).ConfigureAwait(false))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedPasswordInvalid,
                    ResponseKey = "REST_API_MSG_INVALID_USERNAME_OR_PASSWORD",
                    ResponseMessage = "Invalid username or password.",
                    User = request.User
                };
            }

            return new UpdateUserCommandResponse
            {
                Result = UpdateUserCommandResponse.ResultType.Success
            };
        }

        private async Task<bool> UpdateUserPassword(string userId, string newPassword, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A new salt and hash are created for the new password, and both are stored together.
            Password password = _validateUserHelper.CreatePasswordHash(newPassword);
            bool result = await _userProvider.Update(userId, UserUpdateDefinitions.UserUpdatePasswordDefinition(password.Hash, password.Salt), cancellationToken).ConfigureAwait(false);
            return result;
        }
    }
}
