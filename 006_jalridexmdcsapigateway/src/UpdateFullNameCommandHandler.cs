using MediatR;

using System;
using System.Threading;
using System.Threading.Tasks;

using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    ///     Handler for full name type update
    /// </summary>
    internal class UpdateFullNameCommandHandler : IRequestHandler<UpdateFullNameCommandRequest, UpdateUserCommandResponse>
    {
        /// <summary>
        /// Executes queries in the database
        /// </summary>
        private readonly IUserProvider _userProvider;

        /// <summary>
        /// Constructor for <see cref="UpdateFullNameCommandHandler"/>
        /// </summary>
        /// <param name="userProvider">Database for user collection</param> 
        public UpdateFullNameCommandHandler(IUserProvider userProvider)
        {
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        }

        /// <summary>
        ///     Handles a full name type <see cref="UpdateUserCommandRequest"/> through this pipeline.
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
        public async Task<UpdateUserCommandResponse> Handle(UpdateFullNameCommandRequest request, CancellationToken cancellationToken)
        {
            // No validation is done on the new name. Whatever the provider accepts is saved, and
            // the provider returning false is the only failure.
            cancellationToken.ThrowIfCancellationRequested();
            if (!await _userProvider.Update(request.User.Id, UserUpdateDefinitions.FullName(request.NewFullName), cancellationToken).ConfigureAwait(false))
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedFullNameInvalid,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_FULL_NAME_INVALID",
                    ResponseMessage = "Failed to update account information. Unable to update your full name",
                    User = request.User
                };
            }

            // The success response leaves out the User and the response key.
            return new UpdateUserCommandResponse
            {
                Result = UpdateUserCommandResponse.ResultType.Success
            };
        }
    }
}
