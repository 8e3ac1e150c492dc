/*
 * Checks a reset-password request without changing anything: the injected validator decides, and
 * the handler only turns its result into a response. No token store or event bus is used, so the
 * handler adds no side effects beyond what the validator does.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    class ValidateResetPasswordCommandHandler : IRequestHandler<ValidateResetPasswordCommandRequest, ValidateResetPasswordCommandResponse>
    {
        private readonly IValidator<ValidateResetPasswordCommandRequest> _validator;
        private readonly IValidationResultService<ValidateResetPasswordCommandResponse> _validationResultService;

        public ValidateResetPasswordCommandHandler(
            IValidator<ValidateResetPasswordCommandRequest> validator,
            IValidationResultService<ValidateResetPasswordCommandResponse> validationResultService)
        {
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            _validationResultService = validationResultService ?? throw new ArgumentNullException(nameof(validationResultService));
        }

        public async Task<ValidateResetPasswordCommandResponse> Handle(ValidateResetPasswordCommandRequest request, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var validationResult = await _validator.ValidateAsync(request, cancellationToken).ConfigureAwait(false);
            if (!validationResult.IsValid)
            {
                // A failing validation returns the validation service's response, built from the
                // FluentValidation result.
                return _validationResultService.GetResult(validationResult);
            }

            // Success carries no data; it only tells the caller that every validator rule passed.
            return new ValidateResetPasswordCommandResponse
            {
                Result = ValidateResetPasswordCommandResponse.ResultType.Success
            };
        }
    }
}
