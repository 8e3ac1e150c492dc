/*
 * Validation for the three reset-password steps: requesting a reset, checking the secure token and
 * setting the new password. Each validator has a result service that turns a failed
 * ValidationResult into that step's response, with its result code, localization key and message.
 * The request validator also writes what it looks up back onto the request. Whatever runs after
 * validation therefore reads the SMTP flag and the user from the request instead of loading them
 * again.
 */
using FluentValidation;
using FluentValidation.Results;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// SMTP must be enabled; the user is looked up by user name, then e-mail, and kept on the request.
    /// </summary>
    public sealed class RequestResetPasswordCommandValidator : AbstractValidator<RequestResetPasswordCommandRequest>
    {
        public RequestResetPasswordCommandValidator(ISmtpProvider smtpProvider, IUserProvider userProvider)
        {
            // The incoming flag value is ignored and overwritten. A missing stored SMTP
            // configuration counts as not enabled, the same as IsSmtpEnabled being false.
            RuleFor(r => r.IsSmtpConfigConfigured)
                .MustAsync(async (request, _, cancellationToken) =>
                {
                    var smtp = await smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
                    request.IsSmtpConfigConfigured = smtp?.IsSmtpEnabled == true;
                    return request.IsSmtpConfigConfigured;
                });
            RuleFor(r => r.UserInput)
                .MustAsync(async (request, input, cancellationToken) =>
                {
                    // The input is tried as a user name first, and only a null result leads to a
                    // second lookup by e-mail, so a miss costs two queries. This rule is still
                    // evaluated when the SMTP rule fails, since FluentValidation continues to the
                    // next rule by default.
                    request.User = await userProvider.GetByUserName(input, cancellationToken).ConfigureAwait(false)
                                   ?? await userProvider.GetByEmail(input, cancellationToken).ConfigureAwait(false);
                    return request.User != null;
                });
        }
    }

    public sealed class ResetPasswordCommandValidator : AbstractValidator<ResetPasswordCommandRequest>
    {
        public ResetPasswordCommandValidator(IValidateUserHelper validateUserHelper)
        {
            // WithErrorCode applies only to the MustAsync check. An empty password fails NotEmpty
            // with FluentValidation's default error code, which the result service maps to
            // FailedPasswordInvalid.
            RuleFor(r => r.NewPassword).NotEmpty()
                .MustAsync(async (password, cancellationToken) => !await validateUserHelper.IsPasswordCommon(password, cancellationToken).ConfigureAwait(false))
                .WithErrorCode(nameof(ResetPasswordCommandResponse.ResultType.FailedPasswordTooCommon));
        }
    }

    public sealed class ValidateResetPasswordCommandValidator : AbstractValidator<ValidateResetPasswordCommandRequest>
    {
        public ValidateResetPasswordCommandValidator(IResetTokenProvider resetTokenProvider)
        {
            RuleFor(r => r.SecureToken).NotEmpty()
                .MustAsync(async (token, cancellationToken) =>
                {
                    var resetToken = await resetTokenProvider.GetBySecureToken(token, cancellationToken).ConfigureAwait(false);
                    // The end time must be strictly later than the current UTC time, so a token
                    // ending exactly now is rejected.
                    return resetToken != null && resetToken.EndValidityTime > DateTime.UtcNow;
                });
        }
    }

    /// <summary>
    /// Only a disabled SMTP is reported; an unknown user answers Success so that accounts cannot be probed.
    /// </summary>
    public sealed class ResetPasswordCommandValidatorResultService : IValidationResultService<RequestResetPasswordCommandResponse>
    {
        /// <summary>
        /// When both rules fail, the SMTP failure decides the response. Matching uses nameof, so
        /// renaming the property keeps this check in step.
        /// </summary>
        public RequestResetPasswordCommandResponse GetResult(ValidationResult validationResult) =>
            validationResult.Errors.Any(e => e.PropertyName == nameof(RequestResetPasswordCommandRequest.IsSmtpConfigConfigured))
                ? new RequestResetPasswordCommandResponse
                {
                    Result = RequestResetPasswordCommandResponse.ResultType.FailedSmtpNotEnabled,
                    ResponseKey = UiLocalizationKey.ResetPassword.FailedSmtpNotEnabled,
                    ResponseMessage = UiLocalizationMessage.ResetPassword.FailedSmtpNotEnabled
                }
                : new RequestResetPasswordCommandResponse { Result = RequestResetPasswordCommandResponse.ResultType.Success };
    }

    public sealed class UpdateResetPasswordCommandValidatorResultService : IValidationResultService<ResetPasswordCommandResponse>
    {
        /// <summary>
        /// Only the first error decides the response. First throws on an empty Errors list, so this
        /// must only be called with a failed result. Example: an empty password puts the NotEmpty
        /// error first; its code differs, which gives FailedPasswordInvalid.
        /// </summary>
        public ResetPasswordCommandResponse GetResult(ValidationResult validationResult) =>
            validationResult.Errors.First().ErrorCode == nameof(ResetPasswordCommandResponse.ResultType.FailedPasswordTooCommon)
                ? new ResetPasswordCommandResponse
                {
                    Result = ResetPasswordCommandResponse.ResultType.FailedPasswordTooCommon,
                    ResponseKey = "REST_API_MSG_UPDATE_USER_FAILED_PASSWORD_TOO_COMMON",
                    ResponseMessage = "The password you have provided is too easy to guess. Please enter a stronger password"
                }
                : new ResetPasswordCommandResponse
                {
                    Result = ResetPasswordCommandResponse.ResultType.FailedPasswordInvalid,
                    ResponseKey = UiLocalizationKey.ResetPassword.FailedPasswordDoesNotMatch,
                    ResponseMessage = UiLocalizationMessage.ResetPassword.FailedPasswordDoesNotMatch
                };
    }

    public sealed class ValidateResetPasswordCommandValidatorResultService : IValidationResultService<ValidateResetPasswordCommandResponse>
    {
        /// <summary>
        /// The errors are ignored: a missing, unknown or expired token all give the same
        /// invalid-token response.
        /// </summary>
        public ValidateResetPasswordCommandResponse GetResult(ValidationResult validationResult) => new()
        {
            Result = ValidateResetPasswordCommandResponse.ResultType.FailedValidateTokenInvalid,
            ResponseKey = UiLocalizationKey.ResetPassword.FailedValidateTokenInvalid,
            ResponseMessage = UiLocalizationMessage.ResetPassword.FailedValidateTokenInvalid
        };
    }
}
