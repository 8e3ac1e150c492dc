/*
 * Runs multi-step user commands through MediatR. The update pipeline builds one command per field
 * that really changes, sends them in a fixed order (email, full name, password), publishes a
 * notification after each success, and reloads the user from the provider at the end. The cleanup
 * pipeline sends a delete command and, only when it succeeds, publishes a refresh-token removal
 * notification, then maps the delete result into its own response type. Both keep no state between
 * calls beyond their injected services.
 */
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    public interface IUpdateUserPipeline
    {
        Task<UpdateUserCommandResponse> Handle(UpdateUserCommandRequest request, CancellationToken cancellationToken = default);
    }

    public interface IUserCleanupPipeline
    {
        Task<UserCleanupCommandResponse> Handle(UserCleanupCommandRequest request, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Applies the changed fields of the request in turn (email, full name, password); the first failure stops it.
    /// </summary>
    internal sealed class UpdateUserPipeline : IUpdateUserPipeline
    {
        private readonly IMediator _mediator;
        private readonly IUserProvider _userProvider;

        public UpdateUserPipeline(IMediator mediator, IUserProvider userProvider)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
        }

        public async Task<UpdateUserCommandResponse> Handle(UpdateUserCommandRequest request, CancellationToken cancellationToken = default)
        {
            var user = request.RequestUser;
            // A request with no resolved user fails at once with the generic error key and
            // message, before any command is built or sent.
            if (user == null)
            {
                return new UpdateUserCommandResponse
                {
                    Result = UpdateUserCommandResponse.ResultType.FailedUserNotFound,
                    ResponseKey = RestResponse.Error.ResponseKey,
                    ResponseMessage = RestResponse.Error.ResponseMessage
                };
            }

            // Each step pairs its command with the property reported in the notification published
            // after that command succeeds.
            var steps = new List<(IRequest<UpdateUserCommandResponse> Command, UpdatedUserProperty Property)>();
            if (!string.IsNullOrWhiteSpace(request.Email) && !string.Equals(request.Email, user.Email, StringComparison.OrdinalIgnoreCase))
            {
                steps.Add((new UpdateEmailCommandRequest { User = user, CurrentPassword = request.CurrentPassword, NewEmail = request.Email }, UpdatedUserProperty.Email));
            }

            // Unlike email, the full-name comparison is case-sensitive, so a change of letter case
            // alone does add a step.
            if (!string.IsNullOrWhiteSpace(request.FullName) && request.FullName != user.FullName)
            {
                steps.Add((new UpdateFullNameCommandRequest { User = user, NewFullName = request.FullName }, UpdatedUserProperty.FullName));
            }

            // Any non-empty new password adds a step; it is not compared with anything, and a
            // whitespace-only value is not filtered out here.
            if (!string.IsNullOrEmpty(request.NewPassword))
            {
                steps.Add((new UpdatePasswordCommandRequest { User = user, CurrentPassword = request.CurrentPassword, NewPassword = request.NewPassword }, UpdatedUserProperty.Password));
            }

            foreach (var (command, property) in steps)
            {
                var response = await _mediator.Send(command, cancellationToken).ConfigureAwait(false);
                // Earlier steps are not undone: if the password step fails after the email step
                // succeeded, the email change and its notification stand and the failing response
                // is returned as is.
                if (response.Result != UpdateUserCommandResponse.ResultType.Success)
                {
                    return response;
                }

                // For the email step the notification carries the request's new address; other
                // steps use the Email held on the request user object.
                await _mediator.Publish(new UpdatedUserNotification
                {
                    UserId = user.Id,
                    UserName = user.UserName,
                    UpdatedUserProperty = property,
                    EmailAddressToUse = property == UpdatedUserProperty.Email ? request.Email : user.Email
                }, cancellationToken).ConfigureAwait(false);
            }

            // The user is read again by ID so the response reflects the applied changes; with no
            // steps at all this still returns Success with the reloaded user.
            return new UpdateUserCommandResponse
            {
                Result = UpdateUserCommandResponse.ResultType.Success,
                ResponseKey = RestResponse.Success.ResponseKey,
                ResponseMessage = RestResponse.Success.ResponseMessage,
                User = await _userProvider.GetById(user.Id, cancellationToken).ConfigureAwait(false)
            };
        }
    }

    /// <summary>
    /// Deletes the user, then drops its refresh tokens.
    /// </summary>
    internal sealed class UserCleanupPipeline : IUserCleanupPipeline
    {
        private readonly IMediator _mediator;

        public UserCleanupPipeline(IMediator mediator) =>
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        public async Task<UserCleanupCommandResponse> Handle(UserCleanupCommandRequest request, CancellationToken cancellationToken = default)
        {
            var deleted = await _mediator.Send(new DeleteUserCommandRequest
            {
                CurrentUserId = request.CurrentUserId,
                ToDeleteUserId = request.ToDeleteUserId
            }, cancellationToken).ConfigureAwait(false);

            // Refresh tokens are dropped only for the deleted user's ID and only after a
            // successful delete; any other result skips the notification.
            if (deleted.Result == DeleteUserCommandResponse.ResultType.Success)
            {
                await _mediator.Publish(new DeleteRefreshTokensNotification { UserId = request.ToDeleteUserId }, cancellationToken).ConfigureAwait(false);
            }

            // The delete response's key, message and user pass through unchanged, while its result
            // is converted to the cleanup result type.
            return new UserCleanupCommandResponse
            {
                Result = DeleteUserToUserCleanupResult.Convert(deleted.Result),
                ResponseKey = deleted.ResponseKey,
                ResponseMessage = deleted.ResponseMessage,
                User = deleted.User
            };
        }
    }
}
