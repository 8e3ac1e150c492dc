/*
 * Holds the SetProperty chains that storage writes hand to an EF Core bulk update. One is a full
 * rewrite of a StorageSql's editable columns. The narrower ones move a storage to another account
 * and group, optionally with a new status, set only its group, or change only its status and
 * message.
 */
using System.Linq.Expressions;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.storages.service;

/// <summary>
/// The column sets the storage handlers write; Id, TenantId and CreatedAt never change, and
/// LastUpdated is set by ExecuteAuditedUpdateAsync.
/// </summary>
internal static class StorageUpdateDefinitions
{
    /// <summary>
    /// Copies every listed column from storage, so null fields in it overwrite stored values rather
    /// than being skipped.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> Update(StorageSql storage) =>
        s => s.SetProperty(x => x.Name, storage.Name)
            .SetProperty(x => x.ClientId, storage.ClientId)
            .SetProperty(x => x.Source, storage.Source)
            .SetProperty(x => x.StorageFunctionality, storage.StorageFunctionality)
            .SetProperty(x => x.TypeName, storage.TypeName)
            .SetProperty(x => x.CategoryType, storage.CategoryType)
            .SetProperty(x => x.ProtocolType, storage.ProtocolType)
            .SetProperty(x => x.VendorType, storage.VendorType)
            .SetProperty(x => x.Status, storage.Status)
            .SetProperty(x => x.StatusMessage, storage.StatusMessage)
            .SetProperty(x => x.GroupId, storage.GroupId)
            .SetProperty(x => x.AccountId, storage.AccountId)
            .SetProperty(x => x.DefaultWorkflowId, storage.DefaultWorkflowId);

    /// <summary>
    /// Moves AccountId and GroupId in one statement, while Status and StatusMessage keep their
    /// stored values.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> UpdateAccount(string accountId, string groupId) =>
        s => s.SetProperty(x => x.AccountId, accountId).SetProperty(x => x.GroupId, groupId);

    /// <summary>
    /// Makes the same move as UpdateAccount and also sets Status, but leaves StatusMessage as it
    /// was.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> UpdateAccountWithStatus(string accountId, string groupId, StorageStatusType status) =>
        s => s.SetProperty(x => x.AccountId, accountId).SetProperty(x => x.GroupId, groupId).SetProperty(x => x.Status, status);

    public static Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> UpdateGroup(string groupId) =>
        s => s.SetProperty(x => x.GroupId, groupId);

    /// <summary>
    /// Writes status.Message as given, so the previous StatusMessage is always replaced along with
    /// the status type.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<StorageSql>, SetPropertyCalls<StorageSql>>> UpdateStatus(NewStorageStatus status) =>
        s => s.SetProperty(x => x.Status, status.StatusType).SetProperty(x => x.StatusMessage, status.Message);
}
