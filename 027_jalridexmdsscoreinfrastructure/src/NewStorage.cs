/*
 * Storage record types with their type and status, plus extensions that produce structured log
 * templates naming a storage.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Storage as the storages service keeps it; Source holds the provider-specific JSON (one of the
/// *Source types) that StorageDto's constructors parse.
/// </summary>
[Serializable]
public sealed class NewStorage
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string GroupId { get; set; }
    public string AccountId { get; set; }
    public string ClientId { get; set; }
    public string Source { get; set; }
    public string StorageFunctionality { get; set; }
    public NewStorageType StorageType { get; set; }
    public NewStorageStatus StorageStatus { get; set; }
    public string? WorkflowId { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; set; }
}

[Serializable]
public sealed class NewStorageType
{
    public string Name { get; set; }
    public StorageCategoryType CategoryType { get; set; }
    public StorageProtocolType ProtocolType { get; set; }
    public StorageVendorType VendorType { get; set; }
}

[Serializable]
public sealed class NewStorageStatus
{
    public StorageStatusType StatusType { get; set; }
    public string? Message { get; set; }
}

public static class NewStorageExtensions
{
    /// <summary>
    /// Placeholders and values pair by position: storageName takes Name and storageId takes Id.
    /// </summary>
    public static TemplateLog GetLogInfo(this NewStorage storage) =>
        new("(name: {storageName}, id: {storageId})", [storage.Name, storage.Id]);

    /// <summary>
    /// Same pairing for a storage used as a destination, under the destination-prefixed placeholder
    /// names.
    /// </summary>
    public static TemplateLog GetDestinationStorageLogInfo(this NewStorage storage) =>
        new("Destination storage: (name: {destinationStorageName}, id: {destinationStorageId}).", [storage.Name, storage.Id]);
}
