/*
 * Holds the English message texts, paired by member name with the keys in UiLocalizationKey, so
 * UiLocalizationKey.GroupStillHasStorageIds and UiLocalizationMessage.GroupStillHasStorageIds
 * describe the same case. The $ prefix has no interpolation holes here, so each value is a plain
 * compile-time constant. When adding a case, add the key and the message under the same name in
 * both classes.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "Constants class, no logic to test.")]
internal static class UiLocalizationMessage
{
    // Backend UI Localization Message
    // ADD storage

    public const string FailedToAddStorageToDatabase = $"Failed to add storage to database.";

    // UPDATE storage
    public const string FailedUpdateStorageNotFound = $"Unable to update storage. The requested storage was not found";

    /// <summary>
    /// Covers a database problem on an existing storage, not a missing one, which has its own
    /// message above.
    /// </summary>
    public const string FailedCannotUpdateDbEntry = $"Unable to update storage. There was a problem with the database";

    // DELETE storage 
    public const string FailedDeleteStorageNotFound = $"Unable to delete storage. The requested storage was not found in the database";

    public const string FailedCannotRemoveDbEntry = $"Unable to delete storage. There was a problem with the database";

    // Common
    public const string FailedActionStorageWithSameNameExists = $"Unable to perform action. A storage with the same name already exists";

    /// <summary>
    /// Worded as a general action failure, so it fits any operation that hits a disabled storage
    /// type.
    /// </summary>
    public const string FailedActionProtocolTypeNotEnabled = $"Unable to perform action. The requested storage type is not enabled.";

    
    // Related to GET storage
    public const string EnumerateStorageContentFailedStorageNotFound = $"We were unable to find this storage. Please make sure a valid connection exists";

    public const string AnErrorHasOccurred = $"An error has occurred";

    /// <summary>
    /// A status rather than an error: the configuration was left unchanged.
    /// </summary>
    public const string ConfigurationNotModified = $"Storage configuration was not modified";

    //GET storage
    public const string GetStorageByIdFailedStorageNotFound = $"Failed to retrieve a storage using the provided storage ID. Storage could not be found";

    /// <summary>
    /// Like the ID lookup above, the client ID and name variants state the identifier that failed
    /// to match.
    /// </summary>
    public const string GetStorageByClientIdFailedStorageNotFound = $"Failed to retrieve a storage using the provided storage client ID. Storage could not be found";

    public const string GetStorageByNameFailedStorageNotFound = $"Failed to retrieve a storage using the provided storage name. Storage could not be found";


    // Related to Group ADD storage
    public const string FailedToAddGroupToDatabase = $"Failed to add group to database.";

    public const string FailedToGetGroupFromDatabase = $"Failed to get group from database.";

    public const string FailedActionGroupWithSameNameExists = $"Unable to perform action. A group with the same name already exists";
    /// <summary>
    /// States that one of the storage IDs does not exist without naming which one, so the text
    /// carries no list of IDs.
    /// </summary>
    public const string FailedToAddGroupStorageIdDoesNotExist = $"Failed to add group because one of the storage Ids do not exist";

    public const string FailedDeleteGroupNotFound = $"Unable to delete group. The requested group was not found in the database";

    public const string GetGroupByIdFailedGroupNotFound = $"Failed to retrieve a group using the provided group ID. Group could not be found";
    
    /// <summary>
    /// Deleting a group is refused while storages are still in it; a separate message covers groups
    /// still tied to accounts.
    /// </summary>
    public const string GroupStillHasStorageIds = $"Failed to delete group because it still has storages";

    public const string FailedToUpdateGroupNotFound = $"Unable to update group. The requested group was not found in the database";

    /// <summary>
    /// Import conflicts cover name or ID, which is wider than the add-time duplicate-name text.
    /// </summary>
    public const string FailedToImportGroupAlreadyExists = $"Failed to import group. A group with the same name or ID already exists";

    /// <summary>
    /// Cancellation text, placed with the group messages but not worded for groups.
    /// </summary>
    public const string OperationCancelled = $"Operation was cancelled";

    // Related to Account ADD account
    public const string FailedToAddAccountToDatabase = $"Failed to add account to database.";

    /// <summary>
    /// Besides reporting the failure, tells the user how to recover: pick another name and try
    /// again.
    /// </summary>
    public const string FailedActionAccountWithSameNameExists = $"Unable to perform action. An account with the same name already exists. Please choose a different name and try again.";

    /// <summary>
    /// Duplicate credentials are reported apart from duplicate names; the import path has its own
    /// text below.
    /// </summary>
    public const string FailedActionAccountWithSameCredentialsExists = $"Unable to perform action. An account with the same credentials already exists";

    public const string FailedToAddAccountStorageIdDoesNotExist = $"Failed to add account because one of the storage Ids do not exist";

    public const string FailedDeleteAccountNotFound = $"Unable to delete account. The requested account was not found in the database";

    public const string GetAccountByIdFailedAccountNotFound = $"Failed to retrieve an account using the provided account ID. Account could not be found";

    /// <summary>
    /// Account counterpart of GroupStillHasStorageIds: deletion fails while storages remain
    /// attached.
    /// </summary>
    public const string AccountStillHasStorageIds = $"Failed to delete account because it still has storages";

    public const string FailedToUpdateAccountNotFound = $"Unable to update account. The requested account was not found in the database";

    public const string FailedToImportAccountAlreadyExists = $"Failed to import account. An account with the same name or ID already exists";

    public const string FailedToImportAccountWithSameCredentialsExists = $"Failed to import account. An account with the same credentials already exists.";

    public const string EnumerateAccountContentFailedAccountNotFound = $"We were unable to find this account. Please make sure a valid connection exists";
    
    //Related Group Ids
    public const string GroupStillAssociatedToAccountIds = $"Failed to delete group because it is still associated with one or more accounts";

    // Remediation
    public const string FailedActionDecryptCredentials = $"Unable to decrypt credentials";
    public const string FailedActionEncryptCredentials = $"Unable to encrypt credentials";
    public const string InvalidRemediationConfiguration = $"Remediation configuration in invalid.";
    /// <summary>
    /// The three "Storage update failed" texts differ by what the workflow destination no longer
    /// matches: user access, user or document library, and site or group. Each asks the user to
    /// review the workflow settings.
    /// </summary>
    public const string InvalidDestinationStorageAccess = $"Storage update failed: One or more workflows use this storage as destination without valid user access. Please review the workflow settings.";
    /// <summary>
    /// Blocks deleting a storage still used as a workflow destination and asks the user to fix
    /// those workflows first.
    /// </summary>
    public const string FailedToDeleteStorageUsedAsDestination = $"Failed to delete storage because it is used as destination in one or more workflows. Please review the workflow configurations before deleting the storage.";
    public const string InvalidDestinationStorageUser = $"Storage update failed: One or more workflows use this storage as destination with a different user or document library configured. Please review the workflow settings.";
    public const string FailedActionVendorTypeNotSet= $"Unable to perform action. The vendor type is not set";
    public const string InvalidDestinationStorageGroup = $"Storage update failed: One or more workflows use this storage as destination with a different site or group configured. Please review the workflow settings.";
}
