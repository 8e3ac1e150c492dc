using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Handler for email type update
    /// </summary>
    internal class UpdateEmailCommandHandler : IRequestHandler<UpdateEmailCommandRequest, UpdateUserCommandResponse>
    {
        /// <summary>
        ///     Validates the user, does not insert anything to the database
        /// </summary>
        private readonly IValidateUserHelper _validateUserHelper;

        /// <summary>
        ///     Executes queries in the database
        /// </summary>
        private readonly IUserProvider _userProvider;

        /// <summary>
        /// Constructor for <see cref="UpdateEmailCommandHandler"/>
        /// </summary>
        /// <param name="validateUserHelper">Validates users through the database</param>
        /// <param name="userProvider">Executes queries through the database</param>
        public UpdateEmailCommandHandler(IValidateUserHelper validateUserHelper, IUserProvider userProvider)
        {
            _validateUserHelper = validateUserHelper ?? throw new ArgumentNullException(nameof(validateUserHelper));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        }

        /// <summary>
        ///     Handles an email type <see cref="UpdateUserCommandRequest"/> through this pipeline.
        /// </summary>
        /// <param name="request">The update user request.</param>
        /// <param name="cancellationToken">
        ///     Notifies the pipeline that it should cancel the operation / request (if it has not already been
        ///     completed).
        /// </param>
        /// <returns>
        ///     A <see cref="UpdateUserCommandResponse" /> which has details about the result of the operation.
        /// </returns>
        /// <exception cref="OperationCanceledException">The Rest Api request has been cancelled by a cancellation request.</exception>
        public async Task<UpdateUserCommandResponse> Handle(UpdateEmailCommandRequest request, CancellationToken cancellationToken)
        {
            // The current password must match before the e-mail changes. The address is checked
            // for reuse next, and then it is written.
            cancellationToken.ThrowIfCancellationRequested();

            // https://csrc.nist.gov/publications/detail/sp/800-63b/final
            // If the user has multi factor authentication enabled (optional), a secondary authentication step may also be required
            if (!_validateUserHelper.VerifyPasswordHash(request.CurrentPassword, request.User.PasswordHash, request.User.PasswordSalt))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedInvalidUsernameOrPassword,
                    ResponseKey = "REST_API_MSG_INVALID_USERNAME_OR_PASSWORD",
                    ResponseMessage = "Invalid username or password.",
                    User = request.User
                };
            }

            // A used address stops the update before any write is made. A failed write gives the
            // same "already used" response, although the real cause differs.
            if (await _validateUserHelper.IsEmailUsed(request.NewEmail, cancellationToken).ConfigureAwait(false) ||
                !await UpdateUserEmail(request.User.Id, request.NewEmail, cancellationToken).ConfigureAwait(false))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedEmailInvalid,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_EMAIL_INVALID",
                    ResponseMessage = "Failed to update account information. This email address has already been used",
                    User = request.User
                };
            }
            // The success response carries no User. Only the failure responses include the
            // request's user.
            return new UpdateUserCommandResponse
            {
                Result = UpdateUserCommandResponse.ResultType.Success
            };
        }

        private async Task<bool> UpdateUserEmail(string userId, string newEmail, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            bool result = await _userProvider.Update(userId, UserUpdateDefinitions.Email(newEmail), cancellationToken).ConfigureAwait(false);
            return result;
        }
    }
}
