/*
 * Checks registration and update requests and collects every failure, as a localization key and
 * message, into one ValidationResult instead of stopping at the first; TryAdd keeps each key only
 * once.
 */
using System.ComponentModel.DataAnnotations;

namespace jalridex.mdss.identity.service;

internal sealed class RegisterUserParametersValidator : IRegisterUserParametersValidator
{
    private const int PasswordMinLength = 12;

    public ValidationResult Validate(RegisterUserParameters parameters)
    {
        var result = new ValidationResult();
        // A blank user name and a blank full name share one error.
        if (string.IsNullOrWhiteSpace(parameters.UserName) || string.IsNullOrWhiteSpace(parameters.FullName))
            result.Errors.TryAdd(UiLocalizationKey.RegisterFailedCannotCreateUser, UiLocalizationMessage.RegisterFailedCannotCreateUser);
        // A missing email and a malformed one are reported separately, never both: the format is
        // checked only when an address is given.
        if (string.IsNullOrWhiteSpace(parameters.Email))
            result.Errors.TryAdd(UiLocalizationKey.UserFailedEmailNotProvided, UiLocalizationMessage.UserFailedEmailNotProvided);
        else if (!new EmailAddressAttribute().IsValid(parameters.Email))
            result.Errors.TryAdd(UiLocalizationKey.UserFailedEmailFormatInvalid, UiLocalizationMessage.UserFailedEmailFormatInvalid);
        // SSO users are created without a local password.
        if (string.IsNullOrWhiteSpace(parameters.SsoUserId) && (parameters.Password?.Length ?? 0) < PasswordMinLength)
            result.Errors.TryAdd(UiLocalizationKey.UserFailedPasswordMinChar, UiLocalizationMessage.UserFailedPasswordMinChar);
        return result;
    }
}

internal sealed class UpdateUserDataParametersValidator : IUpdateUserDataParametersValidator
{
    public ValidationResult Validate(UpdateUserDataParameters parameters)
    {
        var result = new ValidationResult();
        // Only fields present in the update are checked, so a request that changes nothing passes.
        if (parameters.Email is not null && !new EmailAddressAttribute().IsValid(parameters.Email))
            result.Errors.TryAdd(UiLocalizationKey.UserFailedEmailFormatInvalid, UiLocalizationMessage.UserFailedEmailFormatInvalid);
        // A full name that is present but empty or whitespace is refused.
        if (parameters.FullName is not null && string.IsNullOrWhiteSpace(parameters.FullName))
            result.Errors.TryAdd(UiLocalizationKey.UpdateUserFailedFullNameInvalid, UiLocalizationMessage.UpdateUserFailedFullNameInvalid);
        // An empty new password is treated as no change; any other new password needs the same 12
        // characters as at registration.
        if (!string.IsNullOrEmpty(parameters.NewPassword) && parameters.NewPassword.Length < 12)
            result.Errors.TryAdd(UiLocalizationKey.UserFailedPasswordMinChar, UiLocalizationMessage.UserFailedPasswordMinChar);
        return result;
    }
}

internal sealed class UpdateUserRoleParametersValidator : IUpdateUserRoleParametersValidator
{
    public ValidationResult Validate(UpdateUserRoleParameters parameters)
    {
        var result = new ValidationResult();
        // Enum.IsDefined also catches numbers cast into UserRole that name no member.
        if (parameters.UserRole == UserRole.Invalid || !Enum.IsDefined(parameters.UserRole))
            result.Errors.TryAdd(UiLocalizationKey.InvalidUserRole, UiLocalizationMessage.InvalidUserRole);
        return result;
    }
}
