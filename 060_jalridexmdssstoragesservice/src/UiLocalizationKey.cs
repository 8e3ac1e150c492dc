/*
 * Holds the constant keys that identify the service's user-facing error and status messages for
 * storages, groups, accounts and remediation. Each public key is an interpolated constant built at
 * compile time from the private RestApiMsg prefix, so FailedToAddStorageToDatabase becomes
 * "REST_API_MSG_FAILED_TO_ADD_STORAGE_TO_DATABASE". Every key has a same-named constant in
 * UiLocalizationMessage holding its English text, so a new key needs a matching message entry.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationKey
{
    // Backend UI Localization Key
    // keys also used by Frontend need to start with "REST_API_MSG_"
    private const string RestApiMsg = "REST_API_MSG_";

    // Related to ADD storage
    public const string FailedToAddStorageToDatabase = $"{RestApiMsg}FAILED_TO_ADD_STORAGE_TO_DATABASE";

    // Related to UPDATE storage
    public const string FailedUpdateStorageNotFound = $"{RestApiMsg}UPDATE_STORAGE_FAILED_STORAGE_NOT_FOUND";
    /// <summary>
    /// Separates a database failure on an existing entry from FailedUpdateStorageNotFound, where no
    /// storage matched the request.
    /// </summary>
    public const string FailedCannotUpdateDbEntry = $"{RestApiMsg}UPDATE_STORAGE_FAILED_CANNOT_UPDATE_DB_ENTRY";

    // Related to DELETE storage
    public const string FailedDeleteStorageNotFound = $"{RestApiMsg}DELETE_STORAGE_FAILED_STORAGE_NOT_FOUND";
    public const string FailedCannotRemoveDbEntry = $"{RestApiMsg}DELETE_STORAGE_FAILED_CANNOT_REMOVE_DB_ENTRY";

    //Common
    public const string FailedActionStorageWithSameNameExists = $"{RestApiMsg}FAILED_ACTION_STORAGE_WITH_SAME_NAME_EXISTS";
    public const string FailedActionProtocolTypeNotEnabled = $"{RestApiMsg}FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED";
    
    //Related to GET storage
    public const string EnumerateStorageContentFailedStorageNotFound = $"{RestApiMsg}ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND";
    /// <summary>
    /// Key text need not mirror the constant name: this one ends in AN_ERROR_OCCURRED, so search by
    /// constant name rather than by text.
    /// </summary>
    public const string AnErrorHasOccurred = $"{RestApiMsg}AN_ERROR_OCCURRED";
    public const string ConfigurationNotModified = $"{RestApiMsg}STORAGE_CONFIGURATION_NOT_MODIFIED";

    //Related GET storage specific by id in atomic function
    public const string GetStorageByIdFailedStorageNotFound = $"{RestApiMsg}GET_STORAGE_BY_ID_FAILED_STORAGE_NOT_FOUND";
    /// <summary>
    /// There is one not-found key per lookup route (id, client id or name), so the reply shows
    /// which identifier failed to match.
    /// </summary>
    public const string GetStorageByClientIdFailedStorageNotFound = $"{RestApiMsg}GET_STORAGE_BY_CLIENT_ID_FAILED_STORAGE_NOT_FOUND";
    public const string GetStorageByNameFailedStorageNotFound = $"{RestApiMsg}GET_STORAGE_BY_NAME_FAILED_STORAGE_NOT_FOUND";

    // Related to Group ADD storage
    public const string FailedToAddGroupToDatabase = $"{RestApiMsg}FAILED_TO_ADD_GROUP_TO_DATABASE";
    public const string FailedToGetGroupFromDatabase = $"{RestApiMsg}FAILED_TO_GET_GROUP_FROM_DATABASE";
    /// <summary>
    /// Group counterpart of FailedActionStorageWithSameNameExists; storages, groups and accounts
    /// each have their own duplicate-name key.
    /// </summary>
    public const string FailedActionGroupWithSameNameExists = $"{RestApiMsg}FAILED_ACTION_GROUP_WITH_SAME_NAME_EXISTS";
    public const string FailedToAddGroupStorageIdDoesNotExist = $"{RestApiMsg}FAILED_TO_ADD_GROUP_STORAGE_ID_DOES_NOT_EXIST";
    public const string FailedDeleteGroupNotFound = $"{RestApiMsg}DELETE_GROUP_FAILED_NOT_FOUND";
    public const string GetGroupByIdFailedGroupNotFound = $"{RestApiMsg}GET_GROUP_BY_ID_FAILED_GROUP_NOT_FOUND";
    /// <summary>
    /// Group deletion is refused while storages still belong to the group, per the paired message;
    /// GroupStillAssociatedToAccountIds covers the same block for accounts.
    /// </summary>
    public const string GroupStillHasStorageIds = $"{RestApiMsg}GROUP_STILL_HAS_STORAGE_IDS";
    public const string FailedToUpdateGroupNotFound = $"{RestApiMsg}FAILED_TO_UPDATE_GROUP_NOT_FOUND";
    /// <summary>
    /// Import has its own conflict key, and its paired message covers a clash on either name or ID,
    /// whereas the add-time key names only the name.
    /// </summary>
    public const string FailedToImportGroupAlreadyExists = $"{RestApiMsg}FAILED_TO_IMPORT_GROUP_ALREADY_EXISTS";
    public const string OperationCancelled = $"{RestApiMsg}REST_API_MSG_OPERATION_CANCELLED";

    // Related to Account ADD account
    public const string FailedToAddAccountToDatabase = $"{RestApiMsg}FAILED_TO_ADD_ACCOUNT_TO_DATABASE";
    public const string FailedActionAccountWithSameNameExists = $"{RestApiMsg}FAILED_ACTION_ACCOUNT_WITH_SAME_NAME_EXISTS";
    /// <summary>
    /// Duplicate credentials get their own keys, one here for add and one for import, apart from
    /// the duplicate-name keys.
    /// </summary>
    public const string FailedActionAccountWithSameCredentialsExists = $"{RestApiMsg}FAILED_ACTION_ACCOUNT_WITH_SAME_CREDENTIALS_EXISTS";
    public const string FailedDeleteAccountNotFound = $"{RestApiMsg}DELETE_ACCOUNT_FAILED_NOT_FOUND";
    public const string GetAccountByIdFailedAccountNotFound = $"{RestApiMsg}GET_ACCOUNT_BY_ID_FAILED_ACCOUNT_NOT_FOUND";
    /// <summary>
    /// Account counterpart of GroupStillHasStorageIds: per the paired message, an account that
    /// still has storages cannot be deleted.
    /// </summary>
    public const string AccountStillHasStorageIds = $"{RestApiMsg}ACCOUNT_STILL_HAS_STORAGE_IDS";
    public const string FailedToUpdateAccountNotFound = $"{RestApiMsg}FAILED_TO_UPDATE_ACCOUNT_NOT_FOUND";
    public const string FailedToAddAccountStorageIdDoesNotExist = $"{RestApiMsg}FAILED_TO_UPDATE_ACCOUNT_STORAGE_ID_DOES_NOT_EXIST";
    public const string FailedToImportAccountAlreadyExists = $"{RestApiMsg}FAILED_TO_IMPORT_ACCOUNT_ALREADY_EXISTS";
    public const string FailedToImportAccountWithSameCredentialsExists = $"{RestApiMsg}FAILED_TO_IMPORT_ACCOUNT_WITH_SAME_CREDENTIALS_EXISTS";
    public const string EnumerateAccountContentFailedAccountNotFound = $"{RestApiMsg}ENUMERATE_ACCOUNT_STORAGES_FAILED_ACCOUNT_NOT_FOUND";

    // Related Group Ids
    public const string GroupStillAssociatedToAccountIds = $"{RestApiMsg}GROUP_STILL_ASSOCIATED_TO_ACCOUNT_IDS";

    // Remediation
    public const string FailedActionDecryptCredentials = $"{RestApiMsg}FAILED_ACTION_DECRYPT_CREDENTIALS";
    public const string FailedActionEncryptCredentials = $"{RestApiMsg}FAILED_ACTION_ENCRYPT_CREDENTIALS";
    public const string InvalidRemediationConfiguration = $"{RestApiMsg}INVALID_REMEDIATION_CONFIGURATION";
    /// <summary>
    /// The three InvalidDestinationStorage keys differ by what a workflow's destination no longer
    /// matches: access, user or document library, and site or group.
    /// </summary>
    public const string InvalidDestinationStorageAccess = $"{RestApiMsg}INVALID_DESTINATION_STORAGE_ACCESS";
    /// <summary>
    /// Used when deleting a storage that a workflow still uses as its destination.
    /// </summary>
    public const string FailedToDeleteStorageUsedAsDestination = $"{RestApiMsg}FAILED_TO_DELETE_STORAGE_USED_AS_DESTINATION";
    public const string InvalidDestinationStorageUser = $"{RestApiMsg}INVALID_DESTINATION_STORAGE_USER";
    public const string FailedActionVendorTypeNotSet = $"{RestApiMsg}FAILED_ACTION_VENDOR_TYPE_NOT_SET";
    public const string InvalidDestinationStorageGroup = $"{RestApiMsg}INVALID_DESTINATION_STORAGE_GROUP";
}
