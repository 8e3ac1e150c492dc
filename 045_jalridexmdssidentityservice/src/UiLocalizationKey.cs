/*
 * Defines the string keys that identify REST API result messages, each built by joining one
 * private prefix to an upper-case suffix. Nested classes group the keys for ABAC roles and
 * permissions, API keys and request authentication. Every value is a compile-time constant. Most
 * member names mirror constants in UiLocalizationMessage, but a member's value is not always its
 * name in upper case.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    /// <summary>
    /// Private, yet the nested classes below can use it because nested types may read their
    /// enclosing type's private members; for example, Success becomes REST_API_MSG_SUCCESS.
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";

    /// <summary>
    /// Joining two consts is itself a constant expression, so every key here can serve as a switch
    /// label or an attribute argument.
    /// </summary>
    public const string Success = RestApiMsg + "SUCCESS";

    public const string AnErrorOccurred = RestApiMsg + "AN_ERROR_OCCURRED";

    public const string RegisterUserSuccess = RestApiMsg + "REGISTER_USER_SUCCESS";

    public const string RegisterFailedUserNameUsed = RestApiMsg + "REGISTER_FAILED_USER_NAME_USED";

    public const string RegisterFailedEmailUsed = RestApiMsg + "REGISTER_FAILED_EMAIL_USED";

    public const string RegisterFailedPasswordTooCommon = RestApiMsg + "REGISTER_FAILED_PASSWORD_TOO_COMMON";

    public const string RegisterFailedCannotCreateUser = RestApiMsg + "REGISTER_FAILED_CANNOT_CREATE_USER";

    /// <summary>
    /// Renaming this member leaves its value, REST_API_MSG_ADD_NEW_USER_SUCCESS, unchanged; the
    /// value and the name are independent.
    /// </summary>
    public const string AddNewUserUserSuccess = RestApiMsg + "ADD_NEW_USER_SUCCESS";

    /// <summary>
    /// A separate key from AuthenticationFailedInvalidUserNameOrPassword further down, whose suffix
    /// begins AUTHENTICATE_FAILED.
    /// </summary>
    public const string InvalidUsernameOrPassword = RestApiMsg + "INVALID_USERNAME_OR_PASSWORD";

    public const string InvalidPassword = RestApiMsg + "INVALID_PASSWORD";

    public const string DeleteUserFailedCurrentUserIsTheSameAsTargetUser = RestApiMsg + "DELETE_USER_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER";

    public const string DeleteUserFailedUserNotFound = RestApiMsg + "DELETE_USER_FAILED_USER_NOT_FOUND";

    public const string DeleteUserFailedOnlyAdmin = RestApiMsg + "DELETE_USER_FAILED_ONLY_ADMIN";

    public const string DeleteUserSuccess = RestApiMsg + "DELETE_USER_SUCCESS";

    public const string DeleteUserFailed = RestApiMsg + "DELETE_USER_FAILED";

    public const string UpdateUserSuccess = RestApiMsg + "UPDATE_USER_SUCCESS";

    public const string UpdateUserFailedEmailInvalid = RestApiMsg + "UPDATE_USER_FAILED_EMAIL_INVALID";

    public const string UpdateUserFailedPasswordTooCommon = RestApiMsg + "UPDATE_USER_FAILED_PASSWORD_TOO_COMMON";

    public const string UpdateUserFailedFullNameInvalid = RestApiMsg + "UPDATE_USER_FAILED_FULL_NAME_INVALID";

    /// <summary>
    /// The value ends in NEW_PASSWORD_MATCHED_OLD_PASSWORD, while the member says Matches; the
    /// string is fixed by the literal, not derived from the name.
    /// </summary>
    public const string UpdateUserFailedNewPasswordMatchesOldPassword = RestApiMsg + "UPDATE_USER_FAILED_NEW_PASSWORD_MATCHED_OLD_PASSWORD";

    public const string UpdateUserRoleFailedCurrentUserIsTheSameAsTargetUser = RestApiMsg + "UPDATE_USER_ROLE_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER";

    public const string UpdateUserRoleSuccess = RestApiMsg + "UPDATE_USER_ROLE_SUCCESS";

    public const string UpdateUserRoleFailedUserNotFound = RestApiMsg + "UPDATE_USER_ROLE_FAILED_USER_NOT_FOUND";

    /// <summary>
    /// The suffix is ACCOUNT_ERROR, which shares no words with the member name.
    /// </summary>
    public const string FailedIssueWithAccount = RestApiMsg + "ACCOUNT_ERROR";

    /// <summary>
    /// This is the only member whose name repeats the RestApiMsg prefix; its value still carries
    /// the prefix once: REST_API_MSG_NOT_ENOUGH_PERMISSIONS.
    /// </summary>
    public const string RestApiMsgNotEnoughPermissions = RestApiMsg + "NOT_ENOUGH_PERMISSIONS";

    public const string UserFailedPasswordMinChar = RestApiMsg + "PASSWORD_MIN_CHAR";

    public const string UserFailedEmailNotProvided = RestApiMsg + "EMAIL_NOT_PROVIDED";

    public const string UserFailedEmailFormatInvalid = RestApiMsg + "EMAIL_FORMAT_INVALID";

    /// <summary>
    /// The suffix reverses the name's word order and reads USER_ROLE_INVALID.
    /// </summary>
    public const string InvalidUserRole = RestApiMsg + "USER_ROLE_INVALID";

    /// <summary>
    /// The value ties this key to role updates (UPDATE_USER_ROLE_FAILED_ONLY_ADMIN); the delete
    /// case has its own key, DeleteUserFailedOnlyAdmin.
    /// </summary>
    public const string IsTheOnlyAdmin = RestApiMsg + "UPDATE_USER_ROLE_FAILED_ONLY_ADMIN";

    public const string DeleteRefreshTokenFailed = RestApiMsg + "DELETE_REFRESH_TOKEN_FAILED";

    public const string AddRefreshTokenFailed = RestApiMsg + "ADD_REFRESH_TOKEN_FAILED";

    public const string UpdateRefreshTokenFailed = RestApiMsg + "UPDATE_REFRESH_TOKEN_FAILED";

    public const string RefreshTokenNotFound = RestApiMsg + "REFRESH_TOKEN_NOT_FOUND";

    /// <summary>
    /// Three refresh-related keys here differ in suffix, although their counterparts in
    /// UiLocalizationMessage share one sentence.
    /// </summary>
    public const string RefreshUserTokenFailedJwtNotValid = RestApiMsg + "REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID";

    public const string RefreshUserTokenNotFound = RestApiMsg + "REFRESH_USER_TOKEN_NOT_FOUND";

    public const string ResetTokenNotFound = RestApiMsg + "RESET_TOKEN_NOT_FOUND";

    public const string NotSupported = RestApiMsg + "NOT_SUPPORTED";

    public const string AddResetTokenFailed = RestApiMsg + "ADD_RESET_TOKEN_FAILED";

    public const string DeleteResetTokenFailed = RestApiMsg + "DELETE_RESET_TOKEN_FAILED";

    /// <summary>
    /// Shares its suffix with the member name, so the value is REST_API_MSG_OPERATION_CANCELLED.
    /// </summary>
    public const string OperationCancelled = RestApiMsg + "OPERATION_CANCELLED";

    public const string FailedResetTokenInvalid = RestApiMsg + "FAILED_RESET_TOKEN_INVALID";

    public const string FailedPasswordDoesNotMatch = RestApiMsg + "FAILED_PASSWORD_DOES_NOT_MATCH";

    /// <summary>
    /// The suffix starts with AUTHENTICATE_FAILED, while the member name starts with
    /// AuthenticationFailed.
    /// </summary>
    public const string AuthenticationFailedInvalidUserNameOrPassword = RestApiMsg + "AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD";

    public const string AuthenticationFailedTryAgain = RestApiMsg + "AUTHENTICATE_FAILED_TRY_AGAIN";

    public const string AuthenticationFailedAccountIsNotActivated = RestApiMsg + "AUTHENTICATE_FAILED_ACCOUNT_IS_NOT_ACTIVATED";

    /// <summary>
    /// This group adds ABAC_ after the shared prefix; for example, RoleNotFound is
    /// REST_API_MSG_ABAC_ROLE_NOT_FOUND.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationKeyAbac
    {
        public const string RoleAlreadyExists = RestApiMsg + "ABAC_ROLE_ALREADY_EXISTS";
        public const string RoleNotFound = RestApiMsg + "ABAC_ROLE_NOT_FOUND";
        public const string RoleDeleteFailed = RestApiMsg + "ABAC_ROLE_DELETE_FAILED";
        /// <summary>
        /// Kept apart from RoleDeleteFailed, so an in-use role and a failed delete produce
        /// different keys.
        /// </summary>
        public const string RoleInUse = RestApiMsg + "ABAC_ROLE_IN_USE";
        public const string InvalidPermission = RestApiMsg + "ABAC_INVALID_PERMISSION";
        public const string RoleAlreadyAssigned = RestApiMsg + "ABAC_ROLE_ALREADY_ASSIGNED";
        public const string PermissionAlreadyAssigned = RestApiMsg + "ABAC_PERMISSION_ALREADY_ASSIGNED";
        public const string PermissionNotFound = RestApiMsg + "ABAC_PERMISSION_NOT_FOUND";
        public const string PermissionAlreadyExists = RestApiMsg + "ABAC_PERMISSION_ALREADY_EXISTS";
        /// <summary>
        /// Kept apart from PermissionDeleteFailed, in the same way as RoleInUse above.
        /// </summary>
        public const string PermissionInUse = RestApiMsg + "ABAC_PERMISSION_IN_USE";
        public const string PermissionDeleteFailed = RestApiMsg + "ABAC_PERMISSION_DELETE_FAILED";
        public const string PermissionCreateFailed = RestApiMsg + "ABAC_PERMISSION_CREATE_FAILED";
        public const string PermissionAlreadyInRole = RestApiMsg + "ABAC_PERMISSION_ALREADY_IN_ROLE";
        public const string PermissionNotInRole = RestApiMsg + "ABAC_PERMISSION_NOT_IN_ROLE";
        public const string RoleUpdateFailed = RestApiMsg + "ABAC_ROLE_UPDATE_FAILED";
    }

    /// <summary>
    /// This group adds no group marker, so FailedUserNotFound is REST_API_MSG_FAILED_USER_NOT_FOUND
    /// and sits in the same flat key space as the outer keys.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationKeyApiKey
    {
        public const string FailedGenerateApiKey = RestApiMsg + "FAILED_GENERATE_API_KEY";

        public const string FailedUserNotFound = RestApiMsg + "FAILED_USER_NOT_FOUND";

        /// <summary>
        /// The suffix drops the word ALREADY and reads FAILED_API_KEY_EXISTS.
        /// </summary>
        public const string FailedApiKeyAlreadyExists = RestApiMsg + "FAILED_API_KEY_EXISTS";

        public const string FailedApiKeyNotFound = RestApiMsg + "FAILED_API_KEY_NOT_FOUND";

        public const string FailedToAddApiKey = RestApiMsg + "FAILED_TO_ADD_API_KEY";

        public const string FailedToUpdateApiKey = RestApiMsg + "FAILED_TO_UPDATE_API_KEY";

        public const string FailedToDeleteApiKey = RestApiMsg + "FAILED_TO_DELETE_API_KEY";
    }

    /// <summary>
    /// Every value in this group continues the prefix with REQUEST_AUTHENTICATION_FAILED, then an
    /// optional reason.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
    internal static class UiLocalizationKeyAuthentication
    {
        /// <summary>
        /// The value is REST_API_MSG_REQUEST_AUTHENTICATION_FAILED_TOKEN_INVALID.
        /// </summary>
        public const string RequestAuthenticationFailedTokenInvalid = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_TOKEN_INVALID";

        // Claims
        public const string RequestAuthenticationFailedInvalidTokenClaims = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_INVALID_TOKEN_CLAIMS";

        public const string RequestAuthenticationFailedUserDoesNotExist = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_USER_DOES_NOT_EXIST";

        public const string RequestAuthenticationFailedUserNotValid = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_USER_NOT_VALID";

        // RefreshToken
        public const string RequestAuthenticationFailedRefreshTokenMissing = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_MISSING";
        /// <summary>
        /// The matching message text in UiLocalizationMessageAuthentication describes a decryption
        /// failure, while this key says INVALID.
        /// </summary>
        public const string RequestAuthenticationFailedRefreshTokenInvalid = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_INVALID";
        public const string RequestAuthenticationFailedRefreshTokenNotFound = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_NOT_FOUND";
        public const string RequestAuthenticationFailedRefreshTokenExpired = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_REFRESH_TOKEN_EXPIRED";

        // ApiKey
        public const string RequestAuthenticationFailedApiKeyRequired = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_API_KEY_REQUIRED";
        /// <summary>
        /// Kept apart from ApiKeyRequired above, which has the suffix API_KEY_REQUIRED.
        /// </summary>
        public const string RequestAuthenticationFailedApiKeyInvalid = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_API_KEY_INVALID";

        // SSO provider session
        public const string RequestAuthenticationFailedIdpSessonExpired = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED_IDP_SESSION_EXPIRED";

        // Generic
        public const string RequestAuthenticationFailed = RestApiMsg + "REQUEST_AUTHENTICATION_FAILED";
    }
}
