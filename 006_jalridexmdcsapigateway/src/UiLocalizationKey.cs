/*
 * Defines a fixed set of string keys, most built by joining one shared prefix to an upper-case
 * suffix, so that Success, for example, yields REST_API_MSG_SUCCESS. Most keys sit directly on the
 * class as compile-time constants. The rest are grouped by feature in one of two ways. Some groups
 * are nested static classes of constants. Others are sealed nested classes of read-only
 * properties, reached through shared static instances such as CorePool or TestStorage. The two
 * styles differ at the call site: only the const members can appear in switch case labels,
 * attribute arguments or other constant expressions.
 */
namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Static and internal, so callers inside the assembly reach keys as UiLocalizationKey.Member,
/// UiLocalizationKey.Group.Member through an instance field, or
/// UiLocalizationKey.NestedStaticClass.Member for the const groups. The public nested types cannot
/// be seen outside the assembly either, because their enclosing class is internal.
/// </summary>
internal static class UiLocalizationKey
{
    /// <summary>
    /// Every prefixed key reads this private constant, and the nested classes can use it because
    /// nested types see their enclosing type's private members. Changing it renames every prefixed
    /// key at once, but not the one literal in the test-storage group that is written out in full.
    /// </summary>
    private const string RestApiMsg = "REST_API_MSG_";

    /// <summary>
    /// A const field may use an interpolated string only because every hole is itself a const
    /// string; inserting a number or any non-const value would make the declaration fail to
    /// compile. Here the value folds to REST_API_MSG_METADEFENDER_CORE_SETTINGS_INVALID at compile
    /// time.
    /// </summary>
    public const string MetaDefenderCoreSettingsInvalid = $"{RestApiMsg}METADEFENDER_CORE_SETTINGS_INVALID";

    /// <summary>
    /// The string is not derived mechanically from the member name: this value reads
    /// UPDATE_EMAIL_NOTIFICATIONS_FAILED_EMAIL_NOTIFICATIONS_CONFIGURATION_NOT_FOUND, without
    /// SETTINGS. To match an emitted key back to its member, search by the string rather than by
    /// the member name.
    /// </summary>
    public const string UpdateEmailNotificationsSettingsFailedEmailNotificationsNotFound = $"{RestApiMsg}UPDATE_EMAIL_NOTIFICATIONS_FAILED_EMAIL_NOTIFICATIONS_CONFIGURATION_NOT_FOUND";
    public const string StorageServiceUrlInvalid = $"{RestApiMsg}STORAGE_SERVICE_URL_INVALID";

    /// <summary>
    /// A general-purpose key with no operation or reason in its suffix, unlike the specific keys
    /// that follow.
    /// </summary>
    public const string AnErrorOccurred = $"{RestApiMsg}AN_ERROR_OCCURRED";
    public const string UnableToRetrieveBuildVersion = $"{RestApiMsg}UNABLE_TO_RETRIEVE_BUILD_VERSION";
    public const string FailedToAddStorageToDatabase = $"{RestApiMsg}FAILED_TO_ADD_STORAGE_TO_DATABASE";
    /// <summary>
    /// Worked value: the prefix REST_API_MSG_ plus SUCCESS gives REST_API_MSG_SUCCESS. This string
    /// is shared by whatever caller chooses it, so it does not identify which operation succeeded.
    /// </summary>
    public const string Success = $"{RestApiMsg}SUCCESS";

    /// <summary>
    /// Although the member name mentions both add and update, its value holds only
    /// ADD_METADEFENDER_CORE_SERVER_SUCCESS. Any caller that uses it after either operation
    /// therefore emits that same string.
    /// </summary>
    public const string AddOrUpdateMetaDefenderCoreSuccess = $"{RestApiMsg}ADD_METADEFENDER_CORE_SERVER_SUCCESS";
    public const string UpdateMetaDefenderCoreServerUnchanged = $"{RestApiMsg}UPDATE_METADEFENDER_CORE_SERVER_UNCHANGED";
    public const string AddMetaDefenderCoreServerFailedCoreRuleNotFound = $"{RestApiMsg}ADD_METADEFENDER_CORE_SERVER_FAILED_CORE_RULE_NOT_FOUND";
    public const string AddMetaDefenderCoreServerFailedDuplicateCore = $"{RestApiMsg}ADD_METADEFENDER_CORE_SERVER_FAILED_DUPLICATE_CORE";
    /// <summary>
    /// The delete keys form a family: a general failure plus three specific reasons (core not
    /// found, pool not found, last core in its pool). Each reason has its own string, so a message
    /// can name the exact reason.
    /// </summary>
    public const string DeleteMetaDefenderCoreServerFailed = $"{RestApiMsg}DELETE_METADEFENDER_CORE_SERVER_FAILED";
    public const string DeleteMetaDefenderCoreServerFailedCoreNotFound = $"{RestApiMsg}DELETE_METADEFENDER_CORE_SERVER_FAILED_CORE_NOT_FOUND";
    public const string DeleteMetaDefenderCoreServerFailedCorePoolNotFound = $"{RestApiMsg}DELETE_METADEFENDER_CORE_SERVER_FAILED_CORE_POOL_NOT_FOUND";
    public const string DeleteMetaDefenderCoreServerFailedLastMdCoreFromPool = $"{RestApiMsg}DELETE_METADEFENDER_CORE_SERVER_FAILED_LAST_MD_CORE_FROM_POOL";

    /// <summary>
    /// Both process-file keys carry the PROCESS_FILE_FAILED_ stem. The second ends in
    /// PATH_IS_EMPTY, not FILE_PATH_IS_EMPTY as the member name suggests.
    /// </summary>
    public const string ProcessFileFailedStorageNotFound = $"{RestApiMsg}PROCESS_FILE_FAILED_STORAGE_NOT_FOUND";
    public const string ProcessFileFailedFilePathIsEmpty = $"{RestApiMsg}PROCESS_FILE_FAILED_PATH_IS_EMPTY";

    public const string TestIfFileExistsFailedPathIsInvalid = $"{RestApiMsg}TEST_IF_FILE_EXISTS_FAILED_PATH_IS_INVALID";

    /// <summary>
    /// The blob and drive keys below share the TEST_IF_..._EXISTS_FAILED stem, except for the Azure
    /// authentication key, whose value begins AZURE_BLOB_AUTHENTICATION_FAILED instead.
    /// </summary>
    public const string TestIfBlobExistsFailedBlobNotFound = $"{RestApiMsg}TEST_IF_BLOB_EXISTS_FAILED_BLOB_NOT_FOUND";
    public const string TestIfBlobExistsFailedBlobArchived = $"{RestApiMsg}TEST_IF_BLOB_EXISTS_FAILED_BLOB_ARCHIVED";
    public const string TestAzureBlobAuthenticationFailed = $"{RestApiMsg}AZURE_BLOB_AUTHENTICATION_FAILED_INVALID_CREDENTIALS";
    public const string TestIfFileExistsFailedDriveNotFound = $"{RestApiMsg}TEST_IF_FILE_EXISTS_FAILED_DRIVE_NOT_FOUND";

    public const string TestIfFileExistsFailed = $"{RestApiMsg}TEST_IF_FILE_EXISTS_FAILED";
    public const string StartedProcessingFile = $"{RestApiMsg}STARTED_PROCESSING_FILE";
    public const string StartScanSuccess = $"{RestApiMsg}START_SCAN_SUCCESS";

    /// <summary>
    /// The Register* and AddNewUser* families mirror each other reason for reason (name used, email
    /// used, password too common, cannot create) but use distinct strings. An outcome from one flow
    /// never produces the other flow's key. AddNewUser also has a role-parsing reason with no
    /// Register counterpart.
    /// </summary>
    public const string RegisterUserSuccess = $"{RestApiMsg}REGISTER_USER_SUCCESS";
    public const string RegisterFailedUserNameUsed = $"{RestApiMsg}REGISTER_FAILED_USER_NAME_USED";
    public const string RegisterFailedEmailUsed = $"{RestApiMsg}REGISTER_FAILED_EMAIL_USED";
    public const string RegisterFailedPasswordTooCommon = $"{RestApiMsg}REGISTER_FAILED_PASSWORD_TOO_COMMON";
    public const string RegisterFailedCannotCreateUser = $"{RestApiMsg}REGISTER_FAILED_CANNOT_CREATE_USER";

    public const string AddNewUserFailedUserNameUsed = $"{RestApiMsg}ADD_NEW_USER_FAILED_USER_NAME_USED";
    public const string AddNewUserFailedEmailUsed = $"{RestApiMsg}ADD_NEW_USER_FAILED_EMAIL_USED";
    public const string AddNewUserFailedCanNotParseRole = $"{RestApiMsg}ADD_NEW_USER_FAILED_CANNOT_PARSE_ROLE";
    public const string AddNewUserFailedPasswordTooCommon = $"{RestApiMsg}ADD_NEW_USER_FAILED_PASSWORD_TOO_COMMON";
    public const string AddNewUserFailedCannotCreateUser = $"{RestApiMsg}ADD_NEW_USER_FAILED_CANNOT_CREATE_USER";
    public const string AddNewUserUserSuccess = $"{RestApiMsg}ADD_NEW_USER_SUCCESS";

    /// <summary>
    /// Member names say Authentication, but the values use the AUTHENTICATE_FAILED_ stem.
    /// </summary>
    public const string AuthenticationFailedInvalidUserNameOrPassword = $"{RestApiMsg}AUTHENTICATE_FAILED_INVALID_USER_NAME_OR_PASSWORD";
    public const string AuthenticationFailedAccountIsNotActivated = $"{RestApiMsg}AUTHENTICATE_FAILED_ACCOUNT_IS_NOT_ACTIVATED";
    public const string AuthenticationFailedTryAgain = $"{RestApiMsg}AUTHENTICATE_FAILED_TRY_AGAIN";

    /// <summary>
    /// The first two refresh keys lack the FAILED word that the third has. Matching on a
    /// REFRESH_USER_TOKEN_FAILED_ stem would therefore catch only the invalid-JWT case.
    /// </summary>
    public const string RefreshUserTokenNotFound = $"{RestApiMsg}REFRESH_USER_TOKEN_NOT_FOUND";
    public const string RefreshUserTokenExpired = $"{RestApiMsg}REFRESH_USER_TOKEN_EXPIRED";
    public const string RefreshUserTokenFailedJwtNotValid = $"{RestApiMsg}REFRESH_USER_TOKEN_FAILED_JWT_NOT_VALID";

    /// <summary>
    /// Activation keys split a generic failure from four specific causes (deployment id, expiration
    /// date, license content, activation key). Each cause is a separate string under the
    /// LICENSE_ACTIVATION_FAILED stem.
    /// </summary>
    public const string LicenseActivationSuccess = $"{RestApiMsg}LICENSE_ACTIVATION_SUCCESS";
    public const string LicenseActivationFailed = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED";
    public const string LicenseActivationFailedDeploymentIdMalformed = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED_DEPLOYMENT_ID_MALFORMED";
    public const string LicenseActivationFailedExpirationDateNotValid = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED_EXPIRATION_DATE_NOT_VALID";
    public const string LicenseActivationFailedLicenseContentNotValid = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED_LICENSE_CONTENT_NOT_VALID";
    public const string LicenseActivationFailedActivationKeyNotValid = $"{RestApiMsg}LICENSE_ACTIVATION_FAILED_ACTIVATION_KEY_NOT_VALID";

    /// <summary>
    /// These three keys describe license states rather than an activation or deactivation call.
    /// Only the user-count one carries the LICENSE_VALIDATION_FAILED_ stem.
    /// </summary>
    public const string LicenseProductNotActivated = $"{RestApiMsg}LICENSE_PRODUCT_NOT_ACTIVATED";
    public const string LicenseExpired = $"{RestApiMsg}LICENSE_EXPIRED";
    public const string LicenseValidationFailedUserCountFetchFailed = $"{RestApiMsg}LICENSE_VALIDATION_FAILED_USER_COUNT_FETCH_FAILED";

    /// <summary>
    /// The deactivation success key ends in SUCCESSFUL, while activation success ends in SUCCESS. A
    /// lookup keyed on one ending will not find the other.
    /// </summary>
    public const string LicenseDeactivationSuccessful = $"{RestApiMsg}LICENSE_DEACTIVATION_SUCCESSFUL";
    public const string LicenseDeactivationFailed = $"{RestApiMsg}LICENSE_DEACTIVATION_FAILED";
    public const string LicenseDeactivationFailedDeploymentIdMalformed = $"{RestApiMsg}LICENSE_DEACTIVATION_FAILED_DEPLOYMENT_ID_MALFORMED";

    public const string LicenseUnableToRetrieve = $"{RestApiMsg}LICENSE_UNABLE_TO_RETRIEVE";
    public const string LicenseNotFound = $"{RestApiMsg}LICENSE_NOT_FOUND";
    /// <summary>
    /// Shares the LICENSE_VALIDATION_FAILED_ stem with the user-count key above, separated from it
    /// by an unrelated group of members.
    /// </summary>
    public const string LicenseValidationFailedLicensingServiceNetworkError = $"{RestApiMsg}LICENSE_VALIDATION_FAILED_LICENSING_SERVICE_NETWORK_ERROR";

    public const string UserLimitExceeded = $"{RestApiMsg}USER_LIMIT_EXCEEDED";

    public const string EnumerateScanSchedulesFailedStorageNotFound = $"{RestApiMsg}ENUMERATE_SCAN_SCHEDULES_FAILED_STORAGE_NOT_FOUND";

    /// <summary>
    /// Delete-user outcomes: self-deletion, missing user, only-admin, success and a general failure
    /// each map to their own string.
    /// </summary>
    public const string DeleteUserFailedCurrentUserIsTheSameAsTargetUser = $"{RestApiMsg}DELETE_USER_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER";
    public const string DeleteUserFailedUserNotFound = $"{RestApiMsg}DELETE_USER_FAILED_USER_NOT_FOUND";
    public const string DeleteUserFailedOnlyAdmin = $"{RestApiMsg}DELETE_USER_FAILED_ONLY_ADMIN";
    public const string DeleteUserSuccess = $"{RestApiMsg}DELETE_USER_SUCCESS";
    public const string DeleteUserFailed = $"{RestApiMsg}DELETE_USER_FAILED";

    public const string UpdateUserSuccess = $"{RestApiMsg}UPDATE_USER_SUCCESS";
    public const string UpdateUserFailedEmailInvalid = $"{RestApiMsg}UPDATE_USER_FAILED_EMAIL_INVALID";
    public const string UpdateUserFailedPasswordTooCommon = $"{RestApiMsg}UPDATE_USER_FAILED_PASSWORD_TOO_COMMON";
    public const string UpdateUserFailedFullNameInvalid = $"{RestApiMsg}UPDATE_USER_FAILED_FULL_NAME_INVALID";
    /// <summary>
    /// The member says Matches but the value says MATCHED; callers emit the value, so it is the
    /// spelling seen outside the code.
    /// </summary>
    public const string UpdateUserFailedNewPasswordMatchesOldPassword = $"{RestApiMsg}UPDATE_USER_FAILED_NEW_PASSWORD_MATCHED_OLD_PASSWORD";

    /// <summary>
    /// Role-update keys follow the delete-user pattern, including a distinct string for a user
    /// acting on their own account.
    /// </summary>
    public const string UpdateUserRoleFailedCurrentUserIsTheSameAsTargetUser = $"{RestApiMsg}UPDATE_USER_ROLE_FAILED_CURRENT_USER_IS_THE_SAME_AS_TARGET_USER";
    public const string UpdateUserRoleSuccess = $"{RestApiMsg}UPDATE_USER_ROLE_SUCCESS";
    public const string UpdateUserRoleFailedUserNotFound = $"{RestApiMsg}UPDATE_USER_ROLE_FAILED_USER_NOT_FOUND";
    public const string UpdateUserRoleFailedParsingError = $"{RestApiMsg}UPDATE_USER_ROLE_FAILED_PARSING_ERROR";

    public const string ConnectionToTargetMachineWasRefused = $"{RestApiMsg}CONNECTION_TO_TARGET_MACHINE_WAS_REFUSED";

    /// <summary>
    /// Despite the member name, the value is LOGOUT_USER_NOT_FOUND with no FAILED word.
    /// </summary>
    public const string LogoutUserFailedUserNotFound = $"{RestApiMsg}LOGOUT_USER_NOT_FOUND";
    public const string LogoutUserSuccess = $"{RestApiMsg}LOGOUT_USER_SUCCESS";

    public const string FailedToUpdateRetention = $"{RestApiMsg}FAILED_TO_UPDATE_RETENTION";
    public const string RetentionNotFound = $"{RestApiMsg}RETENTION_NOT_FOUND";

    /// <summary>
    /// Revert keys share the REVERT_ENCRYPTED_FILE_FAILED_ stem. The first five describe
    /// preconditions about the scan, storage or file; the rest each name an operation (rename,
    /// download, decryption, deletion, upload, metadata copy). The emitted string alone therefore
    /// tells which one failed.
    /// </summary>
    public const string RevertEncryptedFileFailedScanNotFound = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_SCAN_NOT_FOUND";
    public const string RevertEncryptedFileFailedStorageNotFound = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_STORAGE_NOT_FOUND";
    public const string RevertEncryptedFileFailedFileNotFound = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_FOUND";
    public const string RevertEncryptedFileFailedFileNotSanitized = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_SANITIZED";
    public const string RevertEncryptedFileFailedFileNotEncrypted = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_ENCRYPTED";
    public const string RevertEncryptedFileFailedEncryptedFileRenameFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_RENAME_FAILED";


    public const string RevertEncryptedFileFailedEncryptedFileDownloadFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_DOWNLOAD_FAILED";
    public const string RevertEncryptedFileFailedFileDecryptionFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_FILE_DECRYPTION_FAILED";
    public const string RevertEncryptedFileFailedEncryptedFileDeletionFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_ENCRYPTED_FILE_DELETION_FAILED";
    public const string RevertEncryptedFileFailedDecryptedFileUploadFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_DECRYPTED_FILE_UPLOAD_FAILED";
    public const string RevertEncryptedFileFailedMetadataCopyFailed = $"{RestApiMsg}REVERT_ENCRYPTED_FILE_FAILED_METADATA_COPY_FAILED";

    public const string PasswordValidationSuccess = $"{RestApiMsg}PASSWORD_VALIDATION_SUCCESS";
    /// <summary>
    /// Unlike the authentication key for the same wording, this value has no AUTHENTICATE_FAILED
    /// stem: it is INVALID_USERNAME_OR_PASSWORD.
    /// </summary>
    public const string InvalidUsernameOrPassword = $"{RestApiMsg}INVALID_USERNAME_OR_PASSWORD";
    public const string PasswordValidationFailedTryAgain = $"{RestApiMsg}PASSWORD_VALIDATION_FAILED_TRY_AGAIN";

    /// <summary>
    /// The member name and the value share no words; the value is ACCOUNT_ERROR.
    /// </summary>
    public const string FailedIssueWithAccount = $"{RestApiMsg}ACCOUNT_ERROR";

    public const string EnumerateStorageUsersFailedStorageNotFound = $"{RestApiMsg}ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND";
    public const string EnumerateStorageLocationsFailedStorageNotFound = $"{RestApiMsg}ENUMERATE_STORAGE_LOCATIONS_FAILED_STORAGE_NOT_FOUND";

    /// <summary>
    /// The values end in USER_RETRIEVING_NOT_AVAILABLE and LOCATION_RETRIEVING_NOT_AVAILABLE,
    /// wording that differs from the member names.
    /// </summary>
    public const string EnumerateStorageUsersFailedUserNotAvailableForStorage = $"{RestApiMsg}ENUMERATE_STORAGE_USERS_FAILED_USER_RETRIEVING_NOT_AVAILABLE";
    public const string EnumerateStorageLocationsFailedLocationsNotAvailableForStorage = $"{RestApiMsg}ENUMERATE_STORAGE_LOCATIONS_FAILED_LOCATION_RETRIEVING_NOT_AVAILABLE";

    public const string RestApiMsgNotEnoughPermissions = $"{RestApiMsg}NOT_ENOUGH_PERMISSIONS";

    /// <summary>
    /// These file keys are short general forms. The Files group further down holds separate, more
    /// specific enumerate-files keys under other strings.
    /// </summary>
    public const string FileNotFound = $"{RestApiMsg}FILE_NOT_FOUND";
    public const string FileStorageNotFound = $"{RestApiMsg}FILE_STORAGE_NOT_FOUND";
    public const string FileScanNotFound = $"{RestApiMsg}FILE_SCAN_NOT_FOUND";
    public const string EmailNotificationsConfigNotFound = $"{RestApiMsg}EMAIL_NOTIFICATIONS_CONFIG_NOT_FOUND";
    public const string RequestingUsersForStorageFailed = $"{RestApiMsg}REQUEST_STORAGE_USERS_FAILED";
    public const string RequestingLocationsForStorageFailed = $"{RestApiMsg}REQUEST_STORAGE_LOCATIONS_FAILED";
    /// <summary>
    /// The value is FILE_VALIDATION_FAILED, not a TEST_IF_FILE_EXISTS_ string like the related keys
    /// above.
    /// </summary>
    public const string TestIfFileExistsValidationFailed = $"{RestApiMsg}FILE_VALIDATION_FAILED";

    public const string UserCleanupFailedScanSchedulesWereNotRemoved = $"{RestApiMsg}USER_CLEANUP_FAILED_SCAN_SCHEDULES_WERE_NOT_REMOVED";
    public const string UserCleanupSuccess = $"{RestApiMsg}USER_CLEANUP_SUCCESS";

    /// <summary>
    /// Import failures are split into three stages (empty body, deserialization, upgrade), each
    /// with its own string.
    /// </summary>
    public const string ImportSettingsFailedRequestBodyIsEmpty = $"{RestApiMsg}IMPORT_SETTINGS_FAILED_REQUEST_BODY_IS_EMPTY";
    public const string ImportSettingsFailedFailedToDeserializeConfigFile = $"{RestApiMsg}IMPORT_SETTINGS_FAILED_FAILED_TO_DESERIALIZE_CONFIG_FILE";
    public const string ImportSettingsFailedFailedToUpgradeConfigFile = $"{RestApiMsg}IMPORT_SETTINGS_FAILED_FAILED_TO_UPGRADE_CONFIG_FILE";

    /// <summary>
    /// Username and location-name retrieval each have three parallel reasons (storage not found,
    /// storage not compatible, user not found). The location variant also ends in USER_NOT_FOUND.
    /// </summary>
    public const string RetrieveUserNameFromStorageFailedStorageNotFound = $"{RestApiMsg}RETRIEVE_USERNAME_FROM_STORAGE_FAILED_STORAGE_NOT_FOUND";
    public const string RetrieveLocationNameFromStorageFailedStorageNotFound = $"{RestApiMsg}RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_STORAGE_NOT_FOUND";

    public const string RetrieveUserNameFromStorageFailedStorageNotUserCompatible = $"{RestApiMsg}RETRIEVE_USERNAME_FROM_STORAGE_FAILED_STORAGE_NOT_USER_COMPATIBLE";
    public const string RetrieveLocationNameFromStorageFailedStorageNotLocationCompatible = $"{RestApiMsg}RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_STORAGE_NOT_LOCATION_COMPATIBLE";

    public const string RetrieveUserNameFromStorageFailedUserNotFound = $"{RestApiMsg}RETRIEVE_USERNAME_FROM_STORAGE_FAILED_USER_NOT_FOUND";
    public const string RetrieveLocationNameFromStorageFailedUserNotFound = $"{RestApiMsg}RETRIEVE_LOCATION_NAME_FROM_STORAGE_FAILED_USER_NOT_FOUND";


    /// <summary>
    /// Created once during static initialization and shared by every caller. Keys are read as
    /// UiLocalizationKey.CorePool.Name. The shown group classes hold no instance fields, so the
    /// shared instance carries no state.
    /// </summary>
    public static readonly UiLocalizationKeyCorePool CorePool = new();
    /// <summary>
    /// Sealed, with expression-bodied instance properties instead of const fields. Its keys are not
    /// constant expressions and cannot be used in switch case labels or attribute arguments.
    /// </summary>
    public sealed class UiLocalizationKeyCorePool
    {
        /// <summary>
        /// Each property returns the prefix joined to its suffix on every read. This one yields
        /// REST_API_MSG_FAILED_TO_ADD_CORE_POOL.
        /// </summary>
        public string FailedToAddCorePool => $"{RestApiMsg}FAILED_TO_ADD_CORE_POOL";
        public string FailedToAddCorePoolNameAlreadyExists => $"{RestApiMsg}FAILED_TO_ADD_CORE_POOL_NAME_ALREADY_EXISTS";
        public string FailedToUpdateCorePool => $"{RestApiMsg}FAILED_TO_UPDATE_CORE_POOL";
        public string FailedToUpdateCorePoolNameAlreadyExists => $"{RestApiMsg}FAILED_TO_UPDATE_CORE_POOL_NAME_ALREADY_EXISTS";
        public string FailedToDeleteCorePool => $"{RestApiMsg}FAILED_TO_DELETE_CORE_POOL";
        public string FailedToDeleteCorePoolIsInUse => $"{RestApiMsg}FAILED_TO_DELETE_CORE_POOL_IS_IN_USE";
        public string FailedToDeleteCorePoolNotFound => $"{RestApiMsg}FAILED_TO_DELETE_CORE_POOL_NOT_FOUND";
        /// <summary>
        /// Delete failures distinguish a pool in use, a missing pool and failure to remove its
        /// servers, alongside the general delete failure above.
        /// </summary>
        public string FailedToDeleteCorePoolCouldNotRemoveAssociatedServers => $"{RestApiMsg}FAILED_TO_DELETE_CORE_POOL_COULD_NOT_REMOVE_ASSOCIATED_SERVERS";
    }

    public static readonly UiLocalizationKeyFiles Files = new();
    public sealed class UiLocalizationKeyFiles
    {
        /// <summary>
        /// The four parse keys cover the query values named in their suffixes (scan id, start
        /// index, count, sorting order). The remaining two cover a missing storage or scan during
        /// enumeration.
        /// </summary>
        public string UnableToParseGivenScanId => $"{RestApiMsg}UNABLE_TO_PARSE_SCAN_ID";
        public string UnableToParseGivenStartIndex => $"{RestApiMsg}UNABLE_TO_PARSE_START_INDEX";
        public string UnableToParseGivenCount => $"{RestApiMsg}UNABLE_TO_PARSE_COUNT";
        public string UnableToParseGivenSortingOrder => $"{RestApiMsg}UNABLE_TO_PARSE_SORTING_ORDER";
        public string EnumerateFilesFailedStorageNotFound => $"{RestApiMsg}ENUMERATE_FILES_FAILED_STORAGE_NOT_FOUND";
        public string EnumerateFilesFailedScanNotFound => $"{RestApiMsg}ENUMERATE_FILES_FAILED_SCAN_NOT_FOUND";
    }

    public static readonly UiLocalizationKeyResetPassword ResetPassword = new();
    public sealed class UiLocalizationKeyResetPassword
    {
        /// <summary>
        /// Reset-password values carry no RESET_PASSWORD stem; they begin with FAILED_, so they
        /// cannot be told apart by prefix from other FAILED_ keys.
        /// </summary>
        public string FailedPasswordDoesNotMatch => $"{RestApiMsg}FAILED_PASSWORD_DOES_NOT_MATCH";
        public string FailedResetTokenInvalid => $"{RestApiMsg}FAILED_RESET_TOKEN_INVALID";
        public string FailedValidateTokenInvalid => $"{RestApiMsg}FAILED_VALIDATE_TOKEN_INVALID";
        public string FailedSmtpNotEnabled => $"{RestApiMsg}FAILED_SMTP_NOT_ENABLED";
    }

    public static readonly UiLocalizationKeySecurityChecklist SecurityChecklist = new();
    public sealed class UiLocalizationKeySecurityChecklist
    {
        private const string RestApiFailedToUpdateSecurityCheckListItem = $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM";
        private const string RestApiFailedToGetSecurityCheckList = $"{RestApiMsg}FAILED_TO_GET_SECURITY_CHECKLIST";

        /// <summary>
        /// The checklist keys name storage-type conditions. Two of them mention Amazon S3
        /// explicitly, for the update-item and perform-action paths.
        /// </summary>
        public string FailedToGetSecurityChecklistNotFound => $"{RestApiMsg}FAILED_TO_GET_SECURITY_CHECKLIST_NOT_FOUND";
        public string FailedToUpdateSecurityChecklistItemStorageNotFound => $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM_STORAGE_NOT_FOUND";
        public string FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3 => $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM_STORAGE_NOT_OF_TYPE_AMAZON_S3";
        public string FailedToUpdateSecurityChecklistItemFailedToRetrieve => $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM_FAILED_TO_RETRIEVE";
        public string FailedToUpdateSecurityChecklistItemChecklistNotFound => $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM_CHECKLIST_NOT_FOUND";
        public string FailedToUpdateSecurityChecklistItemChecklistNotEnabled => $"{RestApiMsg}FAILED_TO_UPDATE_SECURITY_CHECKLIST_ITEM_CHECKLIST_NOT_ENABLED";

        public string FailedToPerformActionOnSecurityChecklistStorageNotFound => $"{RestApiMsg}FAILED_TO_PERFORM_ACTION_ON_SECURITY_CHECKLIST_STORAGE_NOT_FOUND";
        public string FailedToPerformActionOnSecurityChecklistStorageNotOfTypeAmazonS3 => $"{RestApiMsg}FAILED_TO_PERFORM_ACTION_ON_SECURITY_CHECKLIST_STORAGE_NOT_OF_TYPE_AMAZON_S3";
    }

    public static readonly UiLocalizationKeySmtp Smtp = new();
    public sealed class UiLocalizationKeySmtp
    {
        /// <summary>
        /// The SMTP keys either report a whole configuration as invalid or missing, or name one
        /// validation rule each.
        /// </summary>
        public string SmtpConfigInvalid => $"{RestApiMsg}SMTP_CONFIGURATION_INVALID";
        public string UpdateSmtpConfigFailedSmtpNotFound => $"{RestApiMsg}UPDATE_SMTP_FAILED_SMTP_CONFIGURATION_NOT_FOUND";

        /// <summary>
        /// The validation keys name field pairings: host and port, username and password
        /// both-or-neither, and a domain allowed only together with credentials. Each pairing has
        /// its own string.
        /// </summary>
        public string ValidateSmtpConfigFailedHostIsRequired => $"{RestApiMsg}VALIDATE_SMTP_FAILED_HOST_IS_REQUIRED";
        public string ValidateSmtpConfigFailedPortIsRequired => $"{RestApiMsg}VALIDATE_SMTP_FAILED_PORT_IS_REQUIRED";
        public string ValidateSmtpConfigFailedHostCannotBeNullIfPortHasValue => $"{RestApiMsg}VALIDATE_SMTP_FAILED_HOST_CANNOT_BE_NULL_IF_PORT_HAS_VALUE";
        public string ValidateSmtpConfigFailedUsernameCannotBeNullIfPasswordHasValue => $"{RestApiMsg}VALIDATE_SMTP_FAILED_USERNAME_CANNOT_BE_NULL_IF_PASSWORD_HAS_VALUE";
        public string ValidateSmtpConfigFailedPasswordCannotBeNullIfUsernameHasValue => $"{RestApiMsg}VALIDATE_SMTP_FAILED_PASSWORD_CANNOT_BE_NULL_IF_USERNAME_HAS_VALUE";
        public string ValidateSmtpConfigFailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided => $"{RestApiMsg}VALIDATE_SMTP_FAILED_DOMAIN_CANNOT_HAVE_VALUE_IF_USERNAME_OR_PASSWORD_IS_NOT_PROVIDED";
    }

    /// <summary>
    /// A static class of const fields, unlike the instance-property groups. Its keys are reached as
    /// UiLocalizationKey.UiLocalizationKeyApiKey.Name and can be used wherever a constant is
    /// required.
    /// </summary>
    public static class UiLocalizationKeyApiKey
    {
        public const string FailedGenerateApiKey = $"{RestApiMsg}FAILED_GENERATE_API_KEY";
        public const string FailedUserNotFound = $"{RestApiMsg}FAILED_USER_NOT_FOUND";
        public const string FailedApiKeyAlreadyExists = $"{RestApiMsg}FAILED_API_KEY_EXISTS";
        public const string FailedApiKeyNotFound = $"{RestApiMsg}FAILED_API_KEY_NOT_FOUND";
        public const string FailedToAddApiKey = $"{RestApiMsg}FAILED_TO_ADD_API_KEY";
        public const string FailedToUpdateApiKey = $"{RestApiMsg}FAILED_TO_UPDATE_API_KEY";
        public const string FailedToDeleteApiKey = $"{RestApiMsg}FAILED_TO_DELETE_API_KEY";
    }

    /// <summary>
    /// Declared internal while its sibling classes are public; both are visible only inside the
    /// assembly, because the enclosing class is internal.
    /// </summary>
    internal static class UiLocalizationKeyTerraform
    {
        public const string EventBridgeNotSupportedForThisStorage = $"{RestApiMsg}EVENT_BRIDGE_NOT_SUPPORTED_FOR_THIS_STORAGE";
    }

    public static class UiLocalizationKeyScans
    {
        /// <summary>
        /// The real-time scan keys separate a missing storage from a general retrieval failure. The
        /// delete key covers a rejected list of ids.
        /// </summary>
        public const string UnableToRetrieveRealTimeScanStorageNotFound = $"{RestApiMsg}UNABLE_TO_RETRIEVE_REAL_TIME_SCAN_STORAGE_NOT_FOUND";
        public const string UnableToRetrieveRealTimeScan = $"{RestApiMsg}UNABLE_TO_RETRIEVE_REAL_TIME_SCAN";
        public const string UnableToDeleteScansInvalidListOfIds = $"{RestApiMsg}UNABLE_TO_DELETE_SCANS_INVALID_LIST_OF_IDS";
    }

    /// <summary>
    /// These instances are created in declaration order during static initialization and then
    /// shared, so that, for example, UiLocalizationKey.TestStorage.Failed reads a key through the
    /// shared object.
    /// </summary>
    public static readonly UiLocalizationKeyAddStorage AddStorage = new();
    public static readonly UiLocalizationKeyPostActions PostActions = new();
    public static readonly UiLocalizationKeyScanSchedules ScanSchedules = new();
    public static readonly UiLocalizationKeyTestStorage TestStorage = new();
    public static readonly UiLocalizationKeyUpdateStorage UpdateStorage = new();

    /// <summary>
    /// Groups test-storage failures by backend under the existing headings. Most values use
    /// TEST_STORAGE_FAILED_, but several blocks use other stems, so grouping by string prefix does
    /// not match these headings.
    /// </summary>
    public sealed class UiLocalizationKeyTestStorage
    {
        /// <summary>
        /// A catch-all test failure, distinct from the general-exception key near the end of this
        /// class.
        /// </summary>
        public string Failed => $"{RestApiMsg}TEST_STORAGE_FAILED";

        // Amazon S3 errors
        public string FailedNoSuchHostIsKnown => $"{RestApiMsg}TEST_STORAGE_FAILED_NO_SUCH_HOST_IS_KNOWN";
        /// <summary>
        /// These values keep the common TEST_STORAGE_FAILED_ stem, so the backend is not visible
        /// from the string.
        /// </summary>
        public string FailedInvalidAccessKey => $"{RestApiMsg}TEST_STORAGE_FAILED_INVALID_ACCESS_KEY";
        public string FailedSignatureDoesNotMatch => $"{RestApiMsg}TEST_STORAGE_FAILED_SIGNATURE_DOES_NOT_MATCH";
        public string FailedNoSuchBucket => $"{RestApiMsg}TEST_STORAGE_FAILED_NO_SUCH_BUCKET";
        public string FailedResponseDoesNotIndicateSuccess => $"{RestApiMsg}TEST_STORAGE_FAILED_RESPONSE_DOES_NOT_INDICATE_SUCCESS";
        public string FailedPermanentRedirect => $"{RestApiMsg}TEST_STORAGE_FAILED_PERMANENT_REDIRECT";
        public string FailedNoUser => $"{RestApiMsg}TEST_STORAGE_FAILED_NO_USER";
        public string FailedGroupNotFound => $"{RestApiMsg}TEST_STORAGE_FAILED_GROUP_NOT_FOUND";

        // Azure blob errors
        public string FailedToAuthenticateTheRequest => $"{RestApiMsg}TEST_STORAGE_FAILED_TO_AUTHENTICATE_THE_REQUEST";

        // MS Graph API
        public string FailedNotEnoughPermissions => $"{RestApiMsg}TEST_STORAGE_FAILED_NOT_ENOUGH_PERMISSIONS";
        /// <summary>
        /// Although placed under the MS Graph heading, these six values begin with BOX_ instead of
        /// TEST_STORAGE_FAILED_.
        /// </summary>
        public string UserNotFound => $"{RestApiMsg}BOX_USER_NOT_FOUND";
        public string GroupNotFound => $"{RestApiMsg}BOX_GROUP_NOT_FOUND";
        public string FolderNotFound => $"{RestApiMsg}BOX_FOLDER_NOT_FOUND";
        public string ItemRequestFailed => $"{RestApiMsg}BOX_ITEMS_REQUEST_FAILED";
        public string UsersRequestFailed => $"{RestApiMsg}BOX_USERS_REQUEST_FAILED";
        public string GroupsRequestFailed => $"{RestApiMsg}BOX_GROUPS_REQUEST_FAILED";

        // Box errors
        public string FailedInvalidGrant => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_INVALID_GRANT";
        /// <summary>
        /// The Box keys use the TEST_BOX_STORAGE_FAILED_ stem, separate from the generic
        /// test-storage stem.
        /// </summary>
        public string FailedInvalidRequest => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_INVALID_REQUEST";
        public string FailedUserAccessDenied => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_USER_ACCESS_DENIED";
        public string FailedUserPasswordResetRequired => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_USER_PASSWORD_RESET_REQUIRED";
        public string FailedInvalidClient => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_INVALID_CLIENT";
        public string FailedUnauthorizedClient => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_UNAUTHORIZED_CLIENT";
        public string FailedServiceBlockedByAdministrator => $"{RestApiMsg}TEST_BOX_STORAGE_FAILED_SERVICE_BLOCKED_BY_ADMINISTRATOR";

        // Azure
        public string FailedAuthorizationRequestDenied => $"{RestApiMsg}TEST_STORAGE_FAILED_AUTHORIZATION_REQUEST_DENIED";
        /// <summary>
        /// Shares the TEST_STORAGE_FAILED_ stem with the authorization key above it.
        /// </summary>
        public string FailedContainerNotFound => $"{RestApiMsg}TEST_STORAGE_FAILED_CONTAINER_NOT_FOUND";

        // Network Share
        public string FailedFolderLocationDoesNotExist => $"{RestApiMsg}TEST_STORAGE_FAILED_THE_FOLDER_LOCATION_DOES_NOT_EXIST";

        // OneDrive errors
        public string FailedInvalidCredentials => $"{RestApiMsg}FAILED_INVALID_CREDENTIALS";
        /// <summary>
        /// The tenant and client id keys use an ONEDRIVE_ stem, while the credentials key above
        /// them is a bare FAILED_INVALID_CREDENTIALS.
        /// </summary>
        public string FailedInvalidTenantId => $"{RestApiMsg}ONEDRIVE_INVALID_TENANT_ID";
        public string FailedInvalidClientId => $"{RestApiMsg}ONEDRIVE_INVALID_CLIENT_ID";

        // GeneralException
        public string FailedGeneralException => $"{RestApiMsg}TEST_STORAGE_FAILED_GENERAL_EXCEPTION";


        /// <summary>
        /// The only member written as a full literal rather than built from RestApiMsg. Its value
        /// starts REST_API_ but not REST_API_MSG_, and a change to the shared prefix does not reach
        /// it.
        /// </summary>
        public string IllegalCharacter => "REST_API_AMAZONS3_ILLEGAL_CHARACTER";
    }

    /// <summary>
    /// Const-based like the API-key group. Its two keys separate a general start failure from a
    /// file whose decryption is already under way.
    /// </summary>
    public static class UiLocalizationKeyStartDecryption
    {
        public const string FailedToStartDecryption = $"{RestApiMsg}FAILED_TO_START_DECRYPTION";
        public const string FailedFileIsDecrypting = $"{RestApiMsg}FAILED_FILE_IS_DECRYPTING";
    }
}
