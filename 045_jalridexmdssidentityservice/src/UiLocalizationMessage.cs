/*
 * Holds fixed English texts for REST API outcomes, with nested classes for ABAC, API keys and
 * request authentication that parallel UiLocalizationKey. Most member names match a key constant
 * there. Some texts have no key of the same name, and several texts repeat word for word under
 * different members. None of the texts contains a format placeholder.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    /// <summary>
    /// Same member name as the key AnErrorOccurred.
    /// </summary>
    public const string AnErrorOccurred = "An error occurred";

    /// <summary>
    /// Its key counterpart is named Success, not SuccessfulRequest.
    /// </summary>
    public const string SuccessfulRequest = "Successful request";

    /// <summary>
    /// UiLocalizationKey has no member with this name; the nearest key name is RegisterUserSuccess.
    /// </summary>
    public const string AccountSuccessfullyCreated = "Your account was successfully created";

    /// <summary>
    /// Same text as AddNewUserFailedUserNameUsed below.
    /// </summary>
    public const string RegisterFailedUserNameUsed = "This username has already been used";

    /// <summary>
    /// Says "email address", whereas AddNewUserFailedEmailUsed says only "email".
    /// </summary>
    public const string RegisterFailedEmailUsed = "This email address has already been used";

    /// <summary>
    /// Same text as AddNewUserFailedPasswordTooCommon.
    /// </summary>
    public const string RegisterFailedPasswordTooCommon = "The password you have provided is too easy to guess. Please enter a stronger password";

    /// <summary>
    /// Same text as AddNewUserFailedCannotCreateUser.
    /// </summary>
    public const string RegisterFailedCannotCreateUser = "Failed to add new user account. Please try again later";

    /// <summary>
    /// The AddNewUserFailed members have no same-named keys in UiLocalizationKey.
    /// </summary>
    public const string AddNewUserFailedUserNameUsed = "This username has already been used";

    public const string AddNewUserFailedEmailUsed = "This email has already been used";

    public const string AddNewUserFailedCannotCreateUser = "Failed to add new user account. Please try again later";

    public const string AddNewUserFailedPasswordTooCommon = "The password you have provided is too easy to guess. Please enter a stronger password";

    public const string AddNewUserUserSuccess = "New user account was successfully created";

    /// <summary>
    /// Shares its member name with the key AuthenticationFailedInvalidUserNameOrPassword;
    /// InvalidUsernameOrPassword further down is a shorter, separate text.
    /// </summary>
    public const string AuthenticationFailedInvalidUserNameOrPassword = "Authentication failed. Username or password is invalid";

    /// <summary>
    /// The line break sits between the member and its value; the value is a single string.
    /// </summary>
    public const string AuthenticationFailedAccountIsNotActivated =
        "Failed to authenticate because your account is not activated. Please contact your administrator to activate your account.";

    /// <summary>
    /// Nearly matches PasswordValidationFailedTryAgain, which says "attempts" rather than "login
    /// attempts".
    /// </summary>
    public const string AuthenticationFailedTryAgain = "Your account has been disabled because of too many failed login attempts. Please try again";

    /// <summary>
    /// This text and the next two are identical, so a user cannot tell a missing token, an expired
    /// token and an invalid JWT apart.
    /// </summary>
    public const string RefreshUserTokenNotFound = "Unable to perform this action because your login session has expired. Please try to login again";

    /// <summary>
    /// UiLocalizationKey has no RefreshUserTokenExpired key.
    /// </summary>
    public const string RefreshUserTokenExpired = "Unable to perform this action because your login session has expired. Please try to login again";

    public const string RefreshUserTokenFailedJwtNotValid = "Unable to perform this action because your login session has expired. Please try to login again";

    public const string DeleteUserFailedCurrentUserIsTheSameAsTargetUser = "Failed to delete user. The currently logged user cannot be deleted";

    public const string DeleteUserFailedUserNotFound = "Failed to delete user. User not found";

    /// <summary>
    /// Covers deletion; the role-change case is IsTheOnlyAdmin.
    /// </summary>
    public const string DeleteUserFailedOnlyAdmin = "Failed to delete user. The only Administrator cannot be deleted";

    public const string DeleteUserSuccess = "Successfully deleted user";

    public const string DeleteUserFailed = "Failed to delete user";

    public const string UpdateUserSuccess = "Successfully updated account information";

    /// <summary>
    /// Despite the member name, the text says the address is already in use; a malformed address
    /// has UserFailedEmailFormatInvalid.
    /// </summary>
    public const string UpdateUserFailedEmailInvalid = "Failed to update account information. This email address has already been used";

    public const string UpdateUserFailedPasswordTooCommon =
        "Failed to update account information. The password you have provided is too easy to guess. Please enter a stronger password";

    /// <summary>
    /// The text speaks of the user's own full name.
    /// </summary>
    public const string UpdateUserFailedFullNameInvalid = "Failed to update account information. Unable to update your full name";

    public const string UpdateUserFailedNewPasswordMatchesOldPassword = "Failed to update account information. New password matches the old one";

    public const string UpdateUserRoleFailedCurrentUserIsTheSameAsTargetUser = "Failed to update user role. The role of the currently logged user cannot be changed";

    public const string UpdateUserRoleSuccess = "Successfully updated user role";

    public const string UpdateUserRoleFailedUserNotFound = "Failed to update user role. User does not exist";

    /// <summary>
    /// UiLocalizationKey has no matching ParsingError key.
    /// </summary>
    public const string UpdateUserRoleFailedParsingError = "Failed to update user role. The role cannot be parsed";

    /// <summary>
    /// This member and LogoutUserSuccess have no same-named keys.
    /// </summary>
    public const string LogoutUserFailedUserNotFound = "Unable to logout. This user does not exist anymore.";

    public const string LogoutUserSuccess = "Successfully logged out";

    /// <summary>
    /// UiLocalizationKey has no matching key.
    /// </summary>
    public const string PasswordValidationSuccess = "Successfully validated password";

    public const string InvalidUsernameOrPassword = "Invalid username or password.";

    public const string InvalidPassword = "Invalid password.";

    /// <summary>
    /// Same shape as AuthenticationFailedTryAgain, but without the word "login".
    /// </summary>
    public const string PasswordValidationFailedTryAgain = "Your account has been disabled because of too many failed attempts. Please try again";

    public const string FailedIssueWithAccount = "There is an issue with this account.";

    /// <summary>
    /// The text speaks only of updating an account, whatever action was refused.
    /// </summary>
    public const string RestApiMsgNotEnoughPermissions = "You don't have enough permissions to update this account";

    /// <summary>
    /// UiLocalizationKey has no matching key.
    /// </summary>
    public const string UserCleanupSuccess = "The user has been successfully deleted. All data related to that user has been removed.";

    /// <summary>
    /// The 12 is written into the text rather than read from UserConstants.MinPasswordLength, which
    /// is also 12, so the two must be changed together.
    /// </summary>
    public const string UserFailedPasswordMinChar = "Password must be at least 12 characters long";

    public const string UserFailedEmailNotProvided = "Email not provided";

    /// <summary>
    /// Differs from UserFailedEmailNotProvided, which covers an empty address.
    /// </summary>
    public const string UserFailedEmailFormatInvalid = "Email format is invalid";

    public const string InvalidUserRole = "User Role is invalid";

    public const string IsTheOnlyAdmin = "Failed to update user role. The role of the only Administrator cannot be changed";

    public const string DeleteRefreshTokenFailed = "Failed to remove refresh tokens";

    public const string AddRefreshTokenFailed = "Failed to add refresh token";

    public const string UpdateRefreshTokenFailed = "Failed to update refresh token";

    /// <summary>
    /// The text says "Failed to get" rather than "not found".
    /// </summary>
    public const string RefreshTokenNotFound = "Failed to get refresh token";

    public const string ResetTokenNotFound = "Failed to get reset token";

    public const string NotSupported = "Not supported";

    public const string AddResetTokenFailed = "Failed to add reset token";

    public const string DeleteResetTokenFailed = "Failed to delete reset token";

    public const string OperationCancelled = "Operation was cancelled.";

    /// <summary>
    /// The text gives no reason, unlike the key name, which says the token was invalid.
    /// </summary>
    public const string FailedResetTokenInvalid = "We were unable to reset your password.";

    /// <summary>
    /// Matches the key FailedPasswordDoesNotMatch.
    /// </summary>
    public const string FailedPasswordDoesNotMatch = "The password and the confirmation password are not identical. Please make sure the passwords are identical";

    /// <summary>
    /// Member names here match UiLocalizationKeyAbac one for one.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationMessageAbac
    {
        public const string RoleAlreadyExists = "A role with this name already exists";
        public const string RoleNotFound = "The role could not be found";
        public const string RoleDeleteFailed = "The role could not be deleted";
        /// <summary>
        /// Explains a refused delete, unlike RoleDeleteFailed, which gives no reason.
        /// </summary>
        public const string RoleInUse = "The role cannot be deleted because it is assigned to one or more users";
        public const string InvalidPermission = "The specified permission does not exist";
        public const string RoleAlreadyAssigned = "This role is already assigned to the user";
        public const string PermissionAlreadyAssigned = "This permission is already assigned to the user";
        public const string PermissionNotFound = "The permission could not be found";
        public const string PermissionAlreadyExists = "A permission with this action and resource already exists";
        /// <summary>
        /// Names both roles and users as possible holders.
        /// </summary>
        public const string PermissionInUse = "The permission cannot be deleted because it is assigned to one or more roles or users";
        public const string PermissionDeleteFailed = "The permission could not be deleted";
        public const string PermissionCreateFailed = "The permission could not be created";
        public const string PermissionAlreadyInRole = "This permission is already assigned to the role";
        public const string PermissionNotInRole = "This permission is not assigned to the role";
        public const string RoleUpdateFailed = "The role could not be updated";
    }

    /// <summary>
    /// Member names here match UiLocalizationKeyApiKey one for one.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationMessageApiKey
    {
        public const string FailedGenerateApiKey = "An error has occurred while trying to generate an API Key.";
        public const string FailedUserNotFound = "The user could not be found.";
        public const string FailedApiKeyAlreadyExists = "The API Key already exists.";
        public const string FailedApiKeyNotFound = "The API Key could not be found.";
        public const string FailedToAddApiKey = "We were unable to add the requested API Key.";
        public const string FailedToUpdateApiKey = "We were unable to update the requested API Key.";
        public const string FailedToDeleteApiKey = "We were unable to delete the requested API Key.";
    }

    /// <summary>
    /// Member names match UiLocalizationKeyAuthentication.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationMessageAuthentication
    {
        /// <summary>
        /// The text names a JWT, while the key suffix says only TOKEN_INVALID.
        /// </summary>
        public const string RequestAuthenticationFailedTokenInvalid = "JWT token is invalid";

        public const string RequestAuthenticationFailedInvalidTokenClaims = "Invalid token claims";

        public const string RequestAuthenticationFailedUserDoesNotExist = "User does not exist";

        public const string RequestAuthenticationFailedUserNotValid = "User is not valid";

        public const string RequestAuthenticationFailedRefreshTokenMissing = "Refresh token is missing";
        /// <summary>
        /// The text gives a likely cause, key rotation, where the key says only that the token is
        /// invalid.
        /// </summary>
        public const string RequestAuthenticationFailedRefreshTokenInvalid = "Token decryption failed, likely due to key rotation";
        public const string RequestAuthenticationFailedRefreshTokenNotFound = "Refresh token not found";
        public const string RequestAuthenticationFailedRefreshTokenExpired = "Refresh token expired";

        public const string RequestAuthenticationFailedApiKeyRequired = "API key is required";
        public const string RequestAuthenticationFailedApiKeyInvalid = "Invalid API key";

        /// <summary>
        /// Member name matches the key RequestAuthenticationFailedIdpSessonExpired, spelling
        /// included.
        /// </summary>
        public const string RequestAuthenticationFailedIdpSessonExpired = "SSO provider session has expired";

        public const string RequestAuthenticationFailed = "Authentication failed";
    }
}
