/*
 * Helpers for the storage add and edit paths. They convert a StorageType into a NewStorageType,
 * build StorageSql rows, build a uniqueness check event and publish a test request. New and edited
 * rows are both saved as NotTested. The publish extension wraps one such row, converted to its
 * DTO, into a TestStoragesEvent together with the account, protocol and tenant.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Static Constant Helpers")]
internal static class StoragesHelper
{
    /// <summary>
    /// A storage saved NotTested (added or edited) is sent to its worker's test_storages_ route; the worker answers
    /// with TestStorageFinishedEvent, which sets its status.
    /// </summary>
    public static Task PublishTestStorageEvent(this IEventBusService eventBusService, StorageSql storage, AccountMessage accountMessage,
        ProtocolType protocolType, string? tenantId, CancellationToken cancellationToken) =>
        eventBusService.PublishTestStorageEvent(new TestStoragesEvent
        {
            StoragesMessage = [storage.ToDtoNonNull()],
            AccountMessage = accountMessage,
            ProtocolType = protocolType,
            TenantId = tenantId
        }, cancellationToken);

    /// <summary>
    /// Converts by serializing to JSON and deserializing as NewStorageType, so only properties with
    /// matching JSON names carry over. A null serialization result makes the method return null
    /// despite its non-nullable return type.
    /// </summary>
    public static NewStorageType GetNewStorageType(StorageType storageType)
    {
        var storageTypeString = JsonParser<StorageType>.Serialize(storageType);
        return storageTypeString != null ? JsonParser<NewStorageType>.Deserialize(storageTypeString)! : null!;
    }

    /// <summary>
    /// Type name, category, protocol and vendor come from storageType, not from the message. Each
    /// call creates two separate version 7 GUIDs, one for Id and one for ClientId.
    /// </summary>
    public static StorageSql CreateNewStorageSql(StorageMessage storageMessage, NewStorageType storageType, string groupId, string accountId, string workflowId) => new()
    {
        Name = storageMessage.Name,
        Source = storageMessage.Source,
        StorageFunctionality = storageMessage.StorageFunctionality,
        TypeName = storageType.Name,
        CategoryType = storageType.CategoryType,
        ProtocolType = storageType.ProtocolType,
        VendorType = storageType.VendorType,
        GroupId = groupId,
        AccountId = accountId,
        Status = StorageStatusType.NotTested,
        ClientId = Guid.CreateVersion7().ToString(),
        Id = Guid.CreateVersion7().ToString(),
        DefaultWorkflowId = workflowId
    };

    /// <summary>
    /// The storage is converted to a StorageMessage and sent with the same-vendor storages to
    /// compare against; tenantId may be null.
    /// </summary>
    public static VerifyStorageUniquenessEvent CreateVerifyStorageUniquenessEvent(NewStorage storageDto, IEnumerable<StorageMessage> sameVendorTypeStorages, ProtocolType protocolType, string? tenantId) => new()
    {
        Storage = storageDto.ToStorageMessage(),
        SameVendorTypeStorages = sameVendorTypeStorages,
        ProtocolType = protocolType,
        TenantId = tenantId
    };

    /// <summary>
    /// Id and ClientId carry over from the old row, and the type fields come from storageType. The
    /// workflow comes from the request when it is non-null and otherwise from the old row. Status
    /// resets to NotTested on every edit. Example: request WorkflowId null over an old
    /// DefaultWorkflowId "w1" keeps "w1".
    /// </summary>
    public static StorageSql CreateNewUpdatedStorageSql(StorageMessage storageMessage, NewStorageType storageType, StorageSql oldStorageSql, string groupId, string accountId, UpdateStorageCommandRequest request) => new()
    {
        Name = storageMessage.Name,
        Source = storageMessage.Source,
        TypeName = storageType.Name,
        ProtocolType = storageType.ProtocolType,
        VendorType = storageType.VendorType,
        CategoryType = storageType.CategoryType,

        // Keeping properties that are not updated from the user (readonly)
        ClientId = oldStorageSql.ClientId,

        StorageFunctionality = storageMessage.StorageFunctionality,

        // Additional properties, with which we already have
        Id = oldStorageSql.Id,
        GroupId = groupId,
        AccountId = accountId,
        Status = StorageStatusType.NotTested,
        DefaultWorkflowId = request.StorageInformation.WorkflowId ?? oldStorageSql.DefaultWorkflowId
    };
}
