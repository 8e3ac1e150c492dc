/*
 * Starts a password reset. After validation it replaces the user's reset tokens with one fresh
 * token valid for an hour, and publishes an event carrying that token. The order matters: old
 * tokens are deleted before the new one is stored, so the user keeps only the latest token.
 * request.User must be non-null once validation passes, because its Id is read without a check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    class ResetPasswordCommandHandler : IRequestHandler<RequestResetPasswordCommandRequest, RequestResetPasswordCommandResponse>
    {
        private readonly IValidator<RequestResetPasswordCommandRequest> _validator;
        private readonly IResetTokenProvider _resetTokenProvider;
        private readonly IEventBusService _eventBusService;
        private readonly IValidationResultService<RequestResetPasswordCommandResponse> _validationResultService;

        public ResetPasswordCommandHandler(
            IValidator<RequestResetPasswordCommandRequest> validator,
            IValidationResultService<RequestResetPasswordCommandResponse> validationResultService,
            IResetTokenProvider resetTokenProvider,
            IEventBusService eventBusService)
        {
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            _resetTokenProvider = resetTokenProvider ?? throw new ArgumentNullException(nameof(resetTokenProvider));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _validationResultService = validationResultService ?? throw new ArgumentNullException(nameof(validationResultService));
        }

        public async Task<RequestResetPasswordCommandResponse> Handle(RequestResetPasswordCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var validationResult = await _validator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);
            if (!validationResult.IsValid)
            {
                // Invalid input returns the validation service's response; no token is deleted or
                // created.
                return _validationResultService.GetResult(validationResult);
            }

            //We want to invalidate all previous tokens that belongs to this user so
            //he/she can't use tham anymore
            await _resetTokenProvider.DeleteByUserId(request.User.Id, cancellationToken).ConfigureAwait(false);

            // UtcNow is read twice, so the end time can fall a hair more than one hour after the
            // start.
            var resetToken = new ResetToken
            {
                SecureToken = SecureToken.GenerateSecureToken(256),// Generate a 256 bytes long secure token
                UserId = request.User.Id,
                StartValidityTime = DateTime.UtcNow, // store creation time of reset token
                EndValidityTime = DateTime.UtcNow.AddHours(1) // Valid for one hour
            };

            // Stored before publishing, so the token already exists in the store by the time the
            // event is sent.
            await _resetTokenProvider.Create(resetToken, cancellationToken).ConfigureAwait(false);

            // The event carries the secure token value itself, not only the user id.
            await _eventBusService.Publish(new ResetPasswordEvent
            {
                UserId = resetToken.UserId,
                SecureToken = resetToken.SecureToken
            }, cancellationToken).ConfigureAwait(false); // fire and forget

            return new RequestResetPasswordCommandResponse
            {
                Result = RequestResetPasswordCommandResponse.ResultType.Success
            };
        }
    }
}
