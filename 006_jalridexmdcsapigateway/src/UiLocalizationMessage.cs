/*
 * Holds the fixed response texts that gateway code can return to its user interface, grouped by
 * feature. It also holds two sibling classes whose properties return uppercase REST_API_MSG_
 * identifiers instead of readable sentences. Flat groups are const strings, declared either on the
 * outer class or in nested static classes, and are reached through type names. The
 * readable-message groups declared as sealed classes are each reached through one static readonly
 * instance on the outer class, so callers write the field and then the property. No type here
 * holds mutable state, no call has to come first, and every value is a compile-time literal.
 */
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Because this class is internal, every const, field and nested type inside it can be seen
    /// only within this assembly, and nested public members do not widen that. Const members are
    /// copied into the calling code when it is compiled, so an edited text reaches a caller only
    /// once that caller is rebuilt.
    /// </summary>
    internal static class UiLocalizationMessage
    {
        /// <summary>
        /// Unlike the AddStorage property group further down, this is a plain const reached as
        /// UiLocalizationMessage.FailedToAddStorageToDatabase, and its wording names no storage
        /// kind or validation cause.
        /// </summary>
        public const string FailedToAddStorageToDatabase = "Failed to add storage to database.";

        public const string UnableToRetrieveBuildVersion = "Unable to retrieve the version due to an unknown issue. Please contact JALRIDEX support center.";
        /// <summary>
        /// These generic outcome texts name no operation and no cause, so they suit any endpoint.
        /// Many of the grouped messages below instead follow the pattern 'Failed to &lt;action&gt;.
        /// &lt;reason&gt;', stating both what failed and why.
        /// </summary>
        public const string SuccessfulRequest = "Successful request";
        public const string AnErrorOccurred = "An error occurred";

        /// <summary>
        /// Member names here follow Action + Failed + Reason. For example,
        /// UpdateEmailNotificationsSettingsFailedEmailNotificationsNotFound splits into the action
        /// UpdateEmailNotificationsSettings, the outcome Failed and the reason
        /// EmailNotificationsNotFound. The text mirrors that split, with the reason after the first
        /// period.
        /// </summary>
        public const string UpdateEmailNotificationsSettingsFailedEmailNotificationsNotFound = "Failed to update Email Notifications settings. Email Notifications configuration settings were not found";

        /// <summary>
        /// Two non-error results of saving a server configuration are listed first. One reports a
        /// successful add or update, and the Unchanged one reports that the submitted configuration
        /// equals what the database already holds.
        /// </summary>
        public const string AddOrUpdateMetaDefenderCoreSuccess = "MetaDefender Core successfully updated";
        public const string UpdateMetaDefenderCoreServerUnchanged = "MetaDefender Core current configuration is identical with the one saved in the database.";
        public const string AddMetaDefenderCoreServerFailedSettingsInvalid = "Failed to add MetaDefender Core server. MetaDefender Core settings are not valid";
        public const string AddMetaDefenderCoreServerFailedCoreRuleNotFound = "Failed to add MetaDefender Core server. The MetaDefender Core rule does not exist.";
        public const string AddMetaDefenderCoreServerFailedDuplicateCore = "Failed to add MetaDefender Core server. An instance with the same address already exists";
        /// <summary>
        /// There are four delete outcomes: a generic failure, the server missing, its pool missing,
        /// and a refusal because the server is the only one left in its pool.
        /// </summary>
        public const string FailedToDeleteMetaDefenderCoreServer = "Failed to delete MetaDefender Core server";
        public const string DeleteMetaDefenderCoreServerFailedCoreNotFound = "Failed to delete MetaDefender Core server. The MetaDefender Core does not exist.";
        public const string DeleteMetaDefenderCoreServerFailedCorePoolNotFound = "Failed to delete MetaDefender Core server. The associated core pool does not exist.";

        public const string DeleteMetaDefenderCoreServerFailedLastMdCoreFromPool = "Failed to delete MetaDefender Core server. It is the last one from the associated core pool.";
        
        /// <summary>
        /// The file-processing and existence-test texts tell apart where a lookup stopped: storage
        /// missing, empty path, path not a file, blob missing, blob archived, or drive missing.
        /// TestIfFileExistsFailed names no cause and asks the user to recheck the input.
        /// </summary>
        public const string FailedToProcessFileStorageNotFound = "The specified storage was not found";
        public const string ProcessFileFailedFilePathIsEmpty = "The file path cannot be empty";
        public const string TestIfFileExistsFailedPathIsInvalid = "The specified path does not represent a valid file";
        public const string TestIfBlobExistsFailedBlobNotFound = "The specified blob does not exist. Please verify container/blob name";
        public const string TestIfBlobExistsFailedBlobArchived = "The specified blob is archived and it cannot be processed";
        public const string TestIfFileExistsFailedDriveNotFound = "The specified drive does not exist";
        public const string TestIfFileExistsFailed = "Failed to test if file exists. Please make sure that the data you have entered is valid";
        public const string StartedProcessingFile = "Started processing file";

        /// <summary>
        /// The RegisterFailed* and AddNewUserFailed* texts carry matching reasons. The username,
        /// weak-password and cannot-create texts are identical, while the duplicate-email pair
        /// differs: 'email address' here and 'email' in AddNewUserFailedEmailUsed. A test comparing
        /// the two sets will see that difference.
        /// </summary>
        public const string AccountSuccessfullyCreated = "Your account was successfully created";
        public const string RegisterFailedUserNameUsed = "This username has already been used";
        public const string RegisterFailedEmailUsed = "This email address has already been used";
        public const string RegisterFailedPasswordTooCommon = "The password you have provided is too easy to guess. Please enter a stronger password";
        public const string RegisterFailedCannotCreateUser = "Failed to add new user account. Please try again later";

        public const string AddNewUserFailedUserNameUsed = "This username has already been used";
        public const string AddNewUserFailedEmailUsed = "This email has already been used";
        public const string AddNewUserFailedCannotCreateUser = "Failed to add new user account. Please try again later";
        /// <summary>
        /// The role-parse failure exists only on the add-user side, and the Register* texts have no
        /// counterpart for it.
        /// </summary>
        public const string AddNewUserFailedCanNotParseRole = "Cannot parse user role.";
        public const string AddNewUserFailedPasswordTooCommon = "The password you have provided is too easy to guess. Please enter a stronger password";
        public const string AddNewUserUserSuccess = "New user account was successfully created";

        /// <summary>
        /// There are three sign-in failures: bad credentials, an account not yet activated, and a
        /// disabled account. AuthenticationFailedTryAgain differs from
        /// PasswordValidationFailedTryAgain further down only in 'failed login attempts' versus
        /// 'failed attempts'.
        /// </summary>
        public const string AuthenticationFailedInvalidUserNameOrPassword = "Authentication failed. Username or password is invalid";
        public const string AuthenticationFailedAccountIsNotActivated = "Failed to authenticate because your account is not activated. Please contact your administrator to activate your account.";
        public const string AuthenticationFailedTryAgain = "Your account has been disabled because of too many failed login attempts. Please try again";

        /// <summary>
        /// RefreshUserTokenNotFound, RefreshUserTokenExpired and RefreshUserTokenFailedJwtNotValid
        /// hold the same sentence. A user therefore sees one 'session expired' message whichever
        /// check failed. Code that must react differently has to branch on which member it picked,
        /// not on the string.
        /// </summary>
        public const string RefreshUserTokenNotFound = "Unable to perform this action because your login session has expired. Please try to login again";
        public const string RefreshUserTokenExpired = "Unable to perform this action because your login session has expired. Please try to login again";
        public const string RefreshUserTokenFailedJwtNotValid = "Unable to perform this action because your login session has expired. Please try to login again";

        /// <summary>
        /// The license texts cover activation, deactivation and validation. Activation and
        /// deactivation each have a malformed-deployment-ID variant, and the two differ in letter
        /// case ('deployment ID' against 'Deployment ID') as well as in the verb.
        /// </summary>
        public const string LicenseActivationSuccess = "Successfully activated this product";
        public const string LicenseActivationFailed = "Failed to activate this product";
        public const string LicenseDeactivationFailedDeploymentIdMalformed = "Failed to deactivate this product. The deployment ID is malformed";
        public const string LicenseActivationFailedDeploymentIdMalformed = "Failed to activate this product. The Deployment ID is malformed";
        public const string LicenseActivationFailedExpirationDateNotValid = "Failed to activate this product. The license expiration is not valid";
        public const string LicenseActivationFailedLicenseContentNotValid = "Failed to activate this product. The license is not valid";
        public const string LicenseActivationFailedActivationKeyNotValid = "Failed to activate this product. The activation key is not valid";
        /// <summary>
        /// LicenseProductNotActivated and LicenseExpired both begin with 'The product is not
        /// activated.', so an expired license is worded as not activated, followed by the cause.
        /// </summary>
        public const string LicenseProductNotActivated = "The product is not activated. Please add a license";
        public const string LicenseExpired = "The product is not activated. The license has expired";
        /// <summary>
        /// Validation can fail on things other than the license content. This text covers a failed
        /// user-count fetch for a storage, and LicenseValidationFailedLicensingServiceNetworkError
        /// covers an error returned by the licensing service.
        /// </summary>
        public const string LicenseValidationFailedUserCountFetchFailed = "License validation failed because fetching user count for the requested storage has failed";
        public const string LicenseDeactivationSuccessful = "Successfully deactivated this product";
        public const string LicenseDeactivationFailed = "Unable to deactivate this product";
        public const string LicenseNotFound = "No license found";
        public const string LicenseUnableToRetrieve = "Unable to retrieve license";
        public const string LicenseValidationFailedLicensingServiceNetworkError = "Unable to validate license because the network request made to the licensing service returned an error";

        /// <summary>
        /// Unlike FailedUserLimitExceeded in the AddStorage group, this text names no operation, so
        /// it reads correctly wherever the per-storage limit is reported.
        /// </summary>
        public const string UserLimitExceeded = "User limit exceeded for storage";
        
        public const string EnumerateScanSchedulesFailedStorageNotFound = "Failed to enumerate scan schedules because the requested storage was not found";
        /// <summary>
        /// The delete-user refusals include deleting the signed-in account and deleting the only
        /// Administrator. UpdateUserRoleFailedCurrentUserIsTheSameAsTargetUser below likewise
        /// refuses to act on the signed-in account.
        /// </summary>
        public const string DeleteUserFailedCurrentUserIsTheSameAsTargetUser = "Failed to delete user. The currently logged user cannot be deleted";
        public const string DeleteUserFailedUserNotFound = "Failed to delete user. User not found";
        public const string DeleteUserFailedOnlyAdmin = "Failed to delete user. The only Administrator cannot be deleted";
        public const string DeleteUserSuccess = "Successfully deleted user";
        public const string DeleteUserFailed = "Failed to delete user";

        /// <summary>
        /// Every UpdateUserFailed* text starts with the same 'Failed to update account
        /// information.' lead, followed by the reason.
        /// </summary>
        public const string UpdateUserSuccess = "Successfully updated account information";
        /// <summary>
        /// The text reports an email address already in use, the same reason
        /// RegisterFailedEmailUsed gives, not a malformed address.
        /// </summary>
        public const string UpdateUserFailedEmailInvalid = "Failed to update account information. This email address has already been used";
        public const string UpdateUserFailedPasswordTooCommon = "Failed to update account information. The password you have provided is too easy to guess. Please enter a stronger password";
        public const string UpdateUserFailedFullNameInvalid = "Failed to update account information. Unable to update your full name";
        public const string UpdateUserFailedNewPasswordMatchesOldPassword = "Failed to update account information. New password matches the old one";

        public const string UpdateUserRoleFailedCurrentUserIsTheSameAsTargetUser = "Failed to update user role. The role of the currently logged user cannot be changed";
        public const string UpdateUserRoleSuccess = "Successfully updated user role";
        public const string UpdateUserRoleFailedUserNotFound = "Failed to update user role. User does not exist";
        public const string UpdateUserRoleFailedParsingError = "Failed to update user role. The role cannot be parsed";

        public const string ConnectionToTargetMachineWasRefused = "No such host is known";

        public const string LogoutUserFailedUserNotFound = "Unable to logout. This user does not exist anymore.";
        public const string LogoutUserSuccess = "Successfully logged out";

        public const string FailedToUpdateRetention = "Unable to update retention configuration. Please try again later.";
        public const string RetentionNotFound = "Retention configuration not found";

        /// <summary>
        /// All revert failures share one leading sentence and fall into three kinds. The first kind
        /// is record lookups (scan, storage, file). The second is eligibility (the file is
        /// sanitized and its original was encrypted). The third is storage and crypto work (rename,
        /// download, decrypt, delete, upload, metadata copy).
        /// </summary>
        public const string RevertEncryptedFileFailedScanNotFound = "Failed to revert Deep CDR. This scan does not exist in our records anymore";
        public const string RevertEncryptedFileFailedStorageNotFound = "Failed to revert Deep CDR. This storage does not exist in our records anymore";
        public const string RevertEncryptedFileFailedFileNotFound = "Failed to revert Deep CDR. This file does not exist in our records anymore";
        public const string RevertEncryptedFileFailedFileNotSanitized = "Failed to revert Deep CDR. This file does not appear to be sanitized";
        public const string RevertEncryptedFileFailedFileNotEncrypted = "Failed to revert Deep CDR. The original file was not encrypted so it's not possible to revert Deep CDR for this file";
        /// <summary>
        /// The rename, download, upload and metadata-copy failures end with 'Please try again.'.
        /// The decryption failure instead refers the user to the logs, and the deletion failure
        /// suggests the file was removed.
        /// </summary>
        public const string RevertEncryptedFileFailedEncryptedFileRenameFailed = "Failed to revert Deep CDR. Unable to rename encrypted file from the storage. Please try again.";
        public const string RevertEncryptedFileFailedEncryptedFileDownloadFailed = "Failed to revert Deep CDR. Unable to download the encrypted file from the storage. Please try again.";
        public const string RevertEncryptedFileFailedFileDecryptionFailed = "Failed to revert Deep CDR. An issue prevents file decryption. Please check the logs for more information.";
        /// <summary>
        /// The text tells the user the encrypted file could not be found in storage, not that a
        /// delete call returned an error.
        /// </summary>
        public const string RevertEncryptedFileFailedEncryptedFileDeletionFailed = "Failed to revert Deep CDR. Unable to find the encrypted file in the storage. This can happen if the file was removed.";

        public const string RevertEncryptedFileFailedDecryptedFileUploadFailed = "Failed to revert Deep CDR. Unable to upload the decrypted file. Please try again.";
        public const string RevertEncryptedFileFailedMetadataCopyFailed = "Failed to revert Deep CDR. Unable to copy metadata from encrypted file to decrypted file. Please try again.";

        /// <summary>
        /// The password-validation results are separate members from the Authentication* ones, with
        /// slightly different wording, so editing one set leaves the other unchanged.
        /// </summary>
        public const string PasswordValidationSuccess = "Successfully validated password";
        public const string InvalidUsernameOrPassword = "Invalid username or password.";
        public const string PasswordValidationFailedTryAgain = "Your account has been disabled because of too many failed attempts. Please try again";
        public const string FailedIssueWithAccount = "There is an issue with this account.";
        /// <summary>
        /// EnumerateStorageUsersFailedStorageNotFound and
        /// EnumerateStorageLocationsFailedStorageNotFound share one sentence. Only the 'not
        /// available' pair below tells users apart from locations.
        /// </summary>
        public const string EnumerateStorageUsersFailedStorageNotFound = "We were unable to find this storage. Please make sure a valid connection exists";
        public const string EnumerateStorageLocationsFailedStorageNotFound = "We were unable to find this storage. Please make sure a valid connection exists";
        public const string EnumerateStorageUsersFailedUserNotAvailableForStorage = "Retrieving users for this storage is not available";
        public const string EnumerateStorageLocationsFailedLocationsNotAvailableForStorage = "Retrieving locations for this storage is not available";

        /// <summary>
        /// Despite its RestApiMsg prefix, this member holds a readable sentence, unlike the
        /// REST_API_MSG_ identifiers returned by the UiLocalizationKey* classes.
        /// </summary>
        public const string RestApiMsgNotEnoughPermissions = "You don't have enough permissions to update this account";

        /// <summary>
        /// The three file-information failures share the lead 'We were unable to retrieve file
        /// information.' and then name which lookup missed: file, scan or storage.
        /// </summary>
        public const string FileNotFound = "We were unable to retrieve file information. File could not be found";
        public const string FileScanNotFound = "We were unable to retrieve file information. The scan in which the file was processed could not be found";
        public const string FileStorageNotFound = "We were unable to retrieve file information. The storage in which the file is stored could not be found";
        public const string EmailNotificationsConfigNotFound = "We were unable to retrieve the notifications configuration. Email notifications configuration could not be found";
        public const string RequestingUsersForStorageFailed = "Users from storage cannot be retrieved";
        public const string RequestingLocationsForStorageFailed = "Locations from storage cannot be retrieved";

        public const string TestIfFileExistsValidationFailed = "File validation failed";
        public const string UserCleanupFailedScanSchedulesWereNotRemoved = "User cleanup failed. We were unable to remove some or all scan schedules created by this user. Please try again.";
        public const string UserCleanupSuccess = "The user has been successfully deleted. All data related to that user has been removed.";
        /// <summary>
        /// The import failures separate three causes, each with its own member: an empty body, a
        /// config that cannot be deserialized, and a config that cannot be upgraded.
        /// </summary>
        public const string ImportSettingsFailedRequestBodyIsEmpty = "Failed to import settings. The file you have entered is empty.";
        public const string ImportSettingsFailedFailedToDeserializeConfigFile = "Failed to import settings. The config file is invalid.";
        public const string ImportSettingsFailedFailedToUpgradeConfigFile = "Failed to import settings. Your config file is either corrupted or it represents an old version which could not be upgraded.";
        /// <summary>
        /// The username and location lookups come in matched triples: storage missing, storage not
        /// compatible, and item missing. The location 'item missing' member is named
        /// RetrieveLocationNameFromStorageFailedUserNotFound, yet its text speaks of the location.
        /// </summary>
        public const string RetrieveUserNameFromStorageFailedStorageNotFound = "We were unable to retrieve the username from storage. The storage could not be found.";
        public const string RetrieveLocationNameFromStorageFailedStorageNotFound = "We were unable to retrieve the location from storage. The storage could not be found.";
        public const string RetrieveUserNameFromStorageFailedStorageNotUserCompatible = "We were unable to retrieve the username from storage. The storage is not user compatible.";
        public const string RetrieveLocationNameFromStorageFailedStorageNotLocationCompatible = "We were unable to retrieve the location from storage. The storage is not location compatible.";
        public const string RetrieveUserNameFromStorageFailedUserNotFound = "We were unable to retrieve the username from storage. The user could not be found.";
        public const string RetrieveLocationNameFromStorageFailedUserNotFound = "We were unable to retrieve the location from storage. The location could not be found.";

        /// <summary>
        /// This nested static class of consts is reached as
        /// UiLocalizationMessage.UiLocalizationMessageApiKey.&lt;member&gt;. It needs no instance,
        /// and its values stay compile-time constants.
        /// </summary>
        public static class UiLocalizationMessageApiKey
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
        /// This is another const-only nested group. As worded, the delete text rejects the supplied
        /// list of IDs as a whole rather than naming any single ID.
        /// </summary>
        public static class UiLocalizationMessageScans
        {
            public const string UnableToRetrieveRealTimeScanStorageNotFound = "We were unable to retrieve real time scan for the provided storage id. Storage not found";
            public const string UnableToRetrieveRealTimeScan = "We were unable to retrieve real time scan for the provided storage id. Real time scan not found.";
            public const string UnableToDeleteScansInvalidListOfIds = "We were unable to delete scans. The list of IDs is invalid.";
        }

        /// <summary>
        /// The instance is created once when UiLocalizationMessage is first initialized. It has no
        /// fields of its own, so sharing it across threads needs no locking, and readonly stops the
        /// field from being reassigned.
        /// </summary>
        public static readonly UiLocalizationMessageCorePool CorePool = new UiLocalizationMessageCorePool();
        /// <summary>
        /// The expression-bodied properties return their literal on every read, and because
        /// literals are interned, repeated reads yield the same string instance. Unlike const
        /// members, these properties cannot serve as switch case labels or attribute arguments.
        /// </summary>
        public sealed class UiLocalizationMessageCorePool
        {
            /// <summary>
            /// Add and update each have a generic failure and a duplicate-name failure. Delete has
            /// four: generic, pool in use by storage units, pool not found, and associated servers
            /// not removed.
            /// </summary>
            public string FailedToAddCorePool => "We were unable to create the provided MetaDefender Core Pool";
            public string FailedToAddCorePoolNameAlreadyExists => "We were unable to create the provided MetaDefender Core Pool because one with the same name already exists";
            public string FailedToUpdateCorePool => "We were unable to update the requested MetaDefender Core Pool";
            public string FailedToUpdateCorePoolNameAlreadyExists => "We were unable to update the requested MetaDefender Core Pool because one with the same name already exists";
            public string FailedToDeleteCorePool => "We were unable to delete the requested MetaDefender Core Pool";
            public string FailedToDeleteCorePoolIsInUse => "We were unable to delete the requested MetaDefender Core Pool because it is used by some storage units";
            public string FailedToDeleteCorePoolNotFound => "We were unable to delete the requested MetaDefender Core Pool because it was not found";
            public string FailedToDeleteCorePoolCouldNotRemoveAssociatedServers => "We were unable to delete the requested MetaDefender Core Pool because the servers associated with it could not be removed";
        }


        public static readonly UiLocalizationMessageFiles Files = new UiLocalizationMessageFiles();
        /// <summary>
        /// The four parse failures each name the request value that could not be parsed (scan ID,
        /// start index, count or sorting order). The two enumerate failures tell apart a missing
        /// storage from a missing scan.
        /// </summary>
        public sealed class UiLocalizationMessageFiles
        {
            public string UnableToParseGivenScanId => "We were unable to parse given scan ID. Please make sure that the scan ID is valid";
            public string UnableToParseGivenStartIndex => "We were unable to parse given start index. Please make sure that the start index is valid";
            public string UnableToParseGivenCount => "We were unable to parse given count. Please make sure that the count is valid";
            public string UnableToParseGivenSortingOrder => "We were unable to parse given sorting order. Please make sure that the sorting order is valid";
            public string EnumerateFilesFailedStorageNotFound => "We were unable to enumerate files because we could not retrieve storage from database. Please make sure a valid connection exists";
            public string EnumerateFilesFailedScanNotFound => "We were unable to enumerate files because we could not retrieve scan from database. Please make sure a valid connection exists";
        }

        public static readonly UiLocalizationMessageResetPassword ResetPassword = new UiLocalizationMessageResetPassword();
        public sealed class UiLocalizationMessageResetPassword
        {
            /// <summary>
            /// FailedResetTokenInvalid gives no reason, unlike FailedValidateTokenInvalid, so the
            /// user learns only that the reset did not happen.
            /// </summary>
            public string FailedValidateTokenInvalid => "The provided secure token is not valid";
            public string FailedResetTokenInvalid => "We were unable to reset your password.";
            public string FailedPasswordDoesNotMatch => "The password and the confirmation password are not identical. Please make sure the passwords are identical";
            /// <summary>
            /// This text ties password reset to mail settings: it tells the user the reset is
            /// refused when no SMTP server is configured.
            /// </summary>
            public string FailedSmtpNotEnabled => "We are unable to reset your password because you do not have an SMTP server configured.";
        }

        public static readonly UiLocalizationMessageSecurityChecklist SecurityChecklist = new UiLocalizationMessageSecurityChecklist();
        /// <summary>
        /// The two private consts hold bare leading sentences, and the public properties spell out
        /// their full texts inline instead of building on them. Editing a private const therefore
        /// changes no public text.
        /// </summary>
        public sealed class UiLocalizationMessageSecurityChecklist
        {
            private const string FailedToUpdateSecurityCheckListItem = "Failed to update the storage security checklist item";
            private const string FailedToGetSecurityCheckList = "Failed to retrieve the storage security checklist";

            public string FailedToGetSecurityChecklistNotFound => "Failed to retrieve the storage security checklist. Security checklist not found.";

            public string FailedToUpdateSecurityChecklistItemStorageNotFound => "Failed to update the storage security checklist item. Storage not found.";
            /// <summary>
            /// Item updates and general checklist actions each carry a storage-type refusal, so
            /// both paths report the same type restriction with different leads.
            /// </summary>
            public string FailedToUpdateSecurityChecklistItemStorageNotOfTypeAmazonS3 => "Failed to update the storage security checklist item. Storage not of type Amazon S3.";

            public string FailedToUpdateSecurityChecklistItemFailedToRetrieve => "Failed to update the storage security checklist item. Failed to retrieve item.";
            public string FailedToUpdateSecurityChecklistItemChecklistNotFound => "Failed to update the storage security checklist item. Failed to retrieve security checklist.";
            public string FailedToUpdateSecurityChecklistItemChecklistNotEnabled => "Failed to update the storage security checklist item. The corresponding security checklist is not enabled.";

            public string FailedToPerformActionOnSecurityChecklistStorageNotFound => "We were unable to perform this action on the storage security checklist. Storage not found.";
            public string FailedToPerformActionOnSecurityChecklistStorageNotOfTypeAmazonS3 => "We were unable to perform this action on the storage security checklist. Storage not of type Amazon S3.";
        }

        public static readonly UiLocalizationMessageSmtp Smtp = new UiLocalizationMessageSmtp();
        /// <summary>
        /// The validation texts encode pairing rules: host and port are each required, host is
        /// needed when port has a value, username and password go together, and domain is allowed
        /// only when both credentials are present. For example, a username with no password but
        /// with a domain matches both the password rule and the domain rule.
        /// </summary>
        public sealed class UiLocalizationMessageSmtp
        {
            public string SmtpConfigInvalid => "Failed to update SMTP configuration settings. Configuration is not valid";
            public string UpdateSmtpConfigFailedSmtpNotFound => "Failed to update SMTP settings. SMTP configuration settings were not found";
            public string ValidateSmtpConfigFailedHostIsRequired => "Failed to validate SMTP configuration. Host is required";
            public string ValidateSmtpConfigFailedPortIsRequired => "Failed to validate SMTP configuration. Port is required";
            public string ValidateSmtpConfigFailedHostCannotBeNullIfPortHasValue => "Failed to validate SMTP configuration. Host cannot be null if port has value";
            public string ValidateSmtpConfigFailedUsernameCannotBeNullIfPasswordHasValue => "Failed to validate SMTP configuration. Username cannot be null if password has value";
            public string ValidateSmtpConfigFailedPasswordCannotBeNullIfUsernameHasValue => "Failed to validate SMTP configuration. Password cannot be null if username has value";
            public string ValidateSmtpConfigFailedDomainCannotHaveValueIfUsernameOrPasswordIsNotProvided => "Failed to validate SMTP configuration. Domain cannot have value if username or password is not provided";
        }

        /// <summary>
        /// Its class is declared at namespace level rather than nested here, yet it is reached
        /// through this field just like the nested groups.
        /// </summary>
        public static readonly UiLocalizationMessageAddStorage AddStorage = new UiLocalizationMessageAddStorage();
        public static readonly UiLocalizationMessagePostActions PostActions = new UiLocalizationMessagePostActions();
        public static readonly UiLocalizationMessageScanSchedules ScanSchedules = new UiLocalizationMessageScanSchedules();


        public static readonly UiLocalizationMessageTestStorage TestStorage = new UiLocalizationMessageTestStorage();
        public static readonly UiLocalizationMessageUpdateStorage UpdateStorage = new UiLocalizationMessageUpdateStorage();
        /// <summary>
        /// ItemsRequestFailed, UsersRequestFailed and GroupsRequestFailed end with a space after
        /// the period, so trimming or exact comparison must account for it. The other texts here
        /// have no trailing space.
        /// </summary>
        public sealed class UiLocalizationMessageTestStorage
        {
            public string Failed => "Testing connection to storage has failed. Please make sure data you have entered is valid";
            public string FailedToAuthenticateTheRequest => "Server failed to authenticate the request. Issuer validation failed. Issuer did not match";
            public string FailedNotEnoughPermissions => "The required storage permissions are not satisfied";
            public string UserNotFound => "The specified user or Custom App was not found.";
            public string GroupNotFound => "The specified group was not found.";
            public string FolderNotFound => "The specified path of the folder was not found. It takes about 10 minutes for a newly created Box folder to be available for discovery.";
            public string ItemsRequestFailed => "An error occurred when trying to retrieve items from Box. ";
            public string UsersRequestFailed => "An error occurred when trying to retrieve users from Box. ";
            public string GroupsRequestFailed => "An error occurred when trying to retrieve groups from Box. ";
            /// <summary>
            /// These member names mirror the OAuth 2.0 token error codes invalid_grant,
            /// invalid_client, invalid_request and unauthorized_client, each paired with a sentence
            /// about the app setup.
            /// </summary>
            public string FailedInvalidGrant => "This Custom App is not configured properly. The client id specified is invalid";
            public string FailedInvalidClient => "This Custom App is not configured properly. The client credentials are invalid";
            public string FailedInvalidRequest => "Cannot obtain token based on the enterprise configuration for your app";
            public string FailedUserAccessDenied => "Unable to integrate this Box configuration because the specified user is not active. Please check user settings.";
            public string FailedUserPasswordResetRequired => "Unable to integrate this Box configuration because the specified user password reset is required.";
            public string FailedUnauthorizedClient => "This Custom App is not configured properly. No public key(s) added";
            public string FailedServiceBlockedByAdministrator => "This Custom App is blocked by your administrator";
            public string FailedResponseDoesNotIndicateSuccess => "The response received from the server does not indicate a successful test";
            public string FailedFolderLocationDoesNotExist => "The specified folder location does not exist";

            /// <summary>
            /// The credential texts from here on cover tenant and client IDs and access rights.
            /// FailedGeneralException names no cause at all.
            /// </summary>
            public string FailedInvalidCredentials => "The credentials used for the OneDrive storage are invalid. Please try again.";
            public string FailedAuthorizationRequestDenied => "The current user doesn't have enough rights for this storage.";
            public string FailedOneDriveInvalidTenantId => "The Tenant ID you have provided is invalid. Please try again.";
            public string FailedOneDriveInvalidClientId => "The Client ID you have provided is invalid. Please try again.";
            public string FailedGeneralException => "There has been a problem with your storage. Please try again.";
            /// <summary>
            /// The text forbids the relative path segments './' and '../' anywhere in a folder
            /// location name.
            /// </summary>
            public string IllegalCharacter => "Folder location could not contain './' or '../' in its name";
        }

        /// <summary>
        /// FailedFileIsDecrypting separates a request for a file that is already being decrypted
        /// from a general start failure.
        /// </summary>
        public static class UiLocalizationMessageStartDecryption
        {
            public const string FailedToStartDecryption = "Decryption could not be started for this file.";
            public const string FailedFileIsDecrypting = "File is already decrypting.";
        }

        /// <summary>
        /// This class is declared internal where its siblings are public. Inside an internal outer
        /// class both have the same assembly-wide reach, so the difference does not change who can
        /// read it.
        /// </summary>
        internal static class UiLocalizationMessageTerraform
        {
            public const string EventBridgeNotSupportedForThisStorage = "EventBridge not supported for this storage type.";
        }
    }

    /// <summary>
    /// These members return identifiers rather than sentences. Its thirteen members have the same
    /// names as those of UiLocalizationMessageAddStorage, in a different order, so one name gives
    /// both the key and its English text. A member added to one class has no counterpart in the
    /// other until it is added there as well.
    /// </summary>
    internal sealed class UiLocalizationKeyAddStorage
    {
        public string FailedAccessKeyIdOrSecretKeyInvalid => "REST_API_MSG_ADD_STORAGE_FAILED_ACCESS_KEY_OR_SECRET_KEY_INVALID";
        /// <summary>
        /// The key strings do not follow one pattern from the member name.
        /// FailedAccessKeyIdOrSecretKeyInvalid yields REST_API_MSG_ADD_STORAGE_FAILED_..., while
        /// FailedInvalidPath yields REST_API_MSG_FAILED_TO_ADD_..., with the words in a different
        /// order, so copy the literal rather than rebuilding it.
        /// </summary>
        public string FailedCannotDeserializeCredentialsFile => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_FAILED_TO_DESERIALIZE_CREDENTIALS_FILE";
        public string FailedEnterpriseIdIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_ENTERPRISE_ID_EMPTY";
        public string FailedPassphraseIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_PASSPHRASE_EMPTY";
        public string FailedPublicKeyIdIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_PUBLIC_KEY_ID_EMPTY";
        public string FailedPrivateKeyIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_PRIVATE_KEY_EMPTY";
        public string FailedClientIdIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_CLIENT_ID_EMPTY";
        public string FailedClientSecretIsEmpty => "REST_API_MSG_ADD_BOX_STORAGE_FAILED_CLIENT_SECRET_EMPTY";
        public string FailedInvalidPath => "REST_API_MSG_FAILED_TO_ADD_SMB_STORAGE_INVALID_PATH";
        public string FailedInvalidStorageType => "REST_API_MSG_FAILED_TO_ADD_SMB_STORAGE_INVALID_STORAGE_TYPE";
        public string FailedStorageWithSameConfigurationExists => "REST_API_MSG_ADD_STORAGE_FAILED_STORAGE_WITH_SAME_CONFIGURATION_EXISTS";
        public string FailedUserLimitExceeded => "REST_API_MSG_ADD_STORAGE_FAILED_USER_LIMIT_EXCEEDED";
        public string FailedAssociatedCorePoolIsEmpty => "REST_API_MSG_ADD_STORAGE_FAILED_ASSOCIATED_CORE_POOL_IS_EMPTY";
    }


    /// <summary>
    /// This is the readable counterpart of UiLocalizationKeyAddStorage, reached through
    /// UiLocalizationMessage.AddStorage. Each credentials-file text names which field in the
    /// uploaded file is empty.
    /// </summary>
    internal sealed class UiLocalizationMessageAddStorage
    {
        public string FailedAccessKeyIdOrSecretKeyInvalid => "Unable to add storage. Access Key ID or Secret Key is invalid";
        public string FailedCannotDeserializeCredentialsFile => "Unable to add Box Storage. Failed to deserialize credentials file";
        public string FailedClientIdIsEmpty => "Unable to add Box Storage. The Client Id field in the credentials file is empty";
        public string FailedClientSecretIsEmpty => "Unable to add Box Storage. The Client Secret field in the credentials file is empty";
        public string FailedEnterpriseIdIsEmpty => "Unable to add Box Storage. The Enterprise ID field in the credentials file is empty";
        public string FailedPassphraseIsEmpty => "Unable to add Box Storage. The Passphrase field in the credentials file is empty";
        public string FailedPublicKeyIdIsEmpty => "Unable to add Box Storage. The Public Key ID field in the credentials file is empty";
        public string FailedPrivateKeyIsEmpty => "Unable to add Box Storage. The Private Key field in the credentials file is empty";
        public string FailedInvalidPath => "Unable to add SMB storage, invalid path.";
        public string FailedInvalidStorageType => "Unable to add SMB storage, invalid storage type.";
        public string FailedStorageWithSameConfigurationExists => "Unable to add storage. A storage with the same configuration already exists";
        /// <summary>
        /// The text ties the per-storage user limit to the license, the same limit that
        /// UserLimitExceeded on the outer class reports without naming an operation.
        /// </summary>
        public string FailedUserLimitExceeded => "Unable to add storage. User limit for the storage exceeded the maximum number of users for this license.";
        public string FailedAssociatedCorePoolIsEmpty => "Unable to add storage. The associated MetaDefender Core pool is empty.";
    }

    /// <summary>
    /// These members return REST_API_MSG_ identifiers for post-action and scan-config refusals.
    /// They cover circular move remediation per file result (blocked, sanitized, allowed), moves to
    /// the same location, a missing destination or storage, and file-tag rules.
    /// </summary>
    internal sealed class UiLocalizationKeyPostActions
    {
        
        /// <summary>
        /// The three circular-move keys differ only in their final result word, so each result
        /// needs its own member.
        /// </summary>
        public string UpdateStorageFailedCircularMoveRemediationForBlockedFiles => "REST_API_MSG_UPDATE_STORAGE_FAILED_CIRCULAR_MOVE_REMEDIATION_FOR_BLOCKED_FILES";

        public string UpdateStorageFailedCircularMoveRemediationForSanitizedFiles => "REST_API_MSG_UPDATE_STORAGE_FAILED_CIRCULAR_MOVE_REMEDIATION_FOR_SANITIZED_FILES";

        public string UpdateStorageFailedCircularMoveRemediationForAllowedFiles => "REST_API_MSG_UPDATE_STORAGE_FAILED_CIRCULAR_MOVE_REMEDIATION_FOR_ALLOWED_FILES";

        public string UpdateScanConfigFailedCannotProcessPostActionsConfig => "REST_API_MSG_UPDATE_SCAN_CONFIG_FAILED_CAN_NOT_PROCESS_POST_ACTIONS_CONFIG";

        public string UpdateDestinationStorageFailedCanNotMoveFilesToSameLocation => "REST_API_MSG_UPDATE_DESTINATION_STORAGE_FAILED_CAN_NOT_MOVE_FILES_TO_SAME_LOCATION";

        public string UpdateStorageFailedDestinationStorageNotFound => "REST_API_MSG_UPDATE_STORAGE_FAILED_DESTINATION_STORAGE_NOT_FOUND";

        public string UpdateScanConfigFailedStorageNotFound => "REST_API_MSG_UPDATE_SCAN_CONFIG_FAILED_STORAGE_NOT_FOUND";

        /// <summary>
        /// The keys write TAGS where the member says Tagging, and CAN_NOT where a member says
        /// Cannot, so a key cannot be rebuilt from its member name.
        /// </summary>
        public string UpdateFileTaggingFailedAtLeastOneTagShouldBeEnabled => "REST_API_MSG_UPDATE_FILE_TAGS_FAILED_AT_LEAST_ONE_TAG_SHOULD_BE_ENABLED";

        public string UpdateFileTaggingFailedDuplicateKeys => "REST_API_MSG_UPDATE_FILE_TAGS_FAILED_DUPLICATE_KEYS";
    }
}
