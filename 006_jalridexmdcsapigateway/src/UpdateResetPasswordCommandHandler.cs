/*
 * Completes a password reset. It validates the request and looks up the reset token by its secure
 * value. It then stores a new password hash and salt for the token's user, removes that user's
 * reset tokens and publishes a completion event. Last, it reads the user back and returns it with
 * Success. An unknown token stops before any write.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using jalridex.mdcs.eventbus;
using System;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Handles the second step, consuming a token that ResetPasswordCommandHandler wrote through
    /// the same reset token provider.
    /// </summary>
    class UpdateResetPasswordCommandHandler : IRequestHandler<ResetPasswordCommandRequest, ResetPasswordCommandResponse>
    {
        private readonly IResetTokenProvider _resetTokenProvider;
        private readonly IUserProvider _userProvider;
        private readonly IValidateUserHelper _validateUserHelper;
        private readonly IValidator<ResetPasswordCommandRequest> _validator;
        private readonly IValidationResultService<ResetPasswordCommandResponse> _validationResultService;
        private readonly IEventBusService _eventBusService;

        public UpdateResetPasswordCommandHandler(
            IValidator<ResetPasswordCommandRequest> validator,
            IValidationResultService<ResetPasswordCommandResponse> validationResultService,
            IResetTokenProvider resetTokenProvider,
            IUserProvider userProvider,
            IValidateUserHelper validateUserHelper,
            IEventBusService eventBusService)
        {
            _resetTokenProvider = resetTokenProvider ?? throw new ArgumentNullException(nameof(resetTokenProvider));
            _userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
            _validateUserHelper = validateUserHelper ?? throw new ArgumentNullException(nameof(validateUserHelper));
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            _validationResultService = validationResultService ?? throw new ArgumentNullException(nameof(validationResultService));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task<ResetPasswordCommandResponse> Handle(ResetPasswordCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var validationResult = await _validator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);
            if (!validationResult.IsValid)
            {
                // Invalid requests return the validation service's response before the token store
                // is touched.
                return _validationResultService.GetResult(validationResult);
            }

            // Check if secure token exist in database
            var resetToken = await _resetTokenProvider.GetBySecureToken(request.SecureToken, cancellationToken).ConfigureAwait(false);
            // An unknown secure token returns FailedResetTokenInvalid before the password is
            // hashed or anything is written.
            if (resetToken == null)
            {
                return new ResetPasswordCommandResponse
                {
                    Result = ResetPasswordCommandResponse.ResultType.FailedResetTokenInvalid,
                    ResponseKey = UiLocalizationKey.ResetPassword.FailedResetTokenInvalid,
                    ResponseMessage = UiLocalizationMessage.ResetPassword.FailedResetTokenInvalid
                };
            }

            // Create new hashed password
            var password = _validateUserHelper.CreatePasswordHash(request.NewPassword);

            // Update user with new password
            var userId = resetToken.UserId;
            // The user id comes from the stored token, not from the request, so the token alone
            // decides whose password changes. The token deletion that follows removes every token
            // of that user. Because it comes after this update, an update that throws leaves the
            // token in place.
            await _userProvider.Update(userId, UserUpdateDefinitions.UserUpdatePasswordDefinition(password.Hash, password.Salt), cancellationToken).ConfigureAwait(false);

            // Delete reset token so it can't be reused
            await _resetTokenProvider.DeleteByUserId(userId, cancellationToken).ConfigureAwait(false);

            // Send this event so that the core server can disconnect all sockets belonging to this user
            await _eventBusService.Publish(new ResetPasswordCompletedEvent { UserId = userId }, cancellationToken).ConfigureAwait(false); // fire and forget

            // Get updated user
            var user = await _userProvider.GetById(userId, cancellationToken).ConfigureAwait(false);

            // The returned User is the one read after the update, and it is passed on without a
            // null check.
            return new ResetPasswordCommandResponse
            {
                Result = ResetPasswordCommandResponse.ResultType.Success,
                User = user
            };
        }
    }
}
