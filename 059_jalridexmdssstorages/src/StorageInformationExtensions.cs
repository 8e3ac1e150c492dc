/*
 * Builds structured log templates for storage information in two shapes, create-time and stored.
 * Each template pairs the name with a "Protocol: X, Vendor: Y" string, a group id and an account
 * id. Null group and account ids are replaced with empty strings before they go into the argument
 * array.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.storages;

public static class StorageInformationExtensions
{
    public static TemplateLog GetLogInfo(this CreateStorageInformation storageInformation) =>
        new(
            "(name: {storageName}; {storageType}; group: {groupId}; account: {accountId})",
            [storageInformation.Name,
                storageInformation.GetStorageType(),
                storageInformation.GroupId ?? string.Empty,
                storageInformation.AccountId ?? string.Empty,
                storageInformation.WorkflowId ?? string.Empty
            ]);

    /// <summary>
    /// Unlike the create-time overload, the name is null-guarded here as well.
    /// </summary>
    public static TemplateLog GetLogInfo(this StorageInformation storageInformation) =>
        new(
            "(name: {storageName}; {storageType}; group: {groupId}; account: {accountId})",
            [storageInformation.Name ?? string.Empty,
                storageInformation.GetStorageType(),
                storageInformation.GroupId ?? string.Empty,
                storageInformation.AccountId ?? string.Empty,
                storageInformation.WorkflowId ?? string.Empty
            ]);

    /// <summary>
    /// Example: a protocol printed as Smb and a vendor printed as DellIsilon give "Protocol: Smb,
    /// Vendor: DellIsilon".
    /// </summary>
    private static string GetStorageType(this CreateStorageInformation storageInformation) =>
        $"Protocol: {storageInformation.ProtocolType}, " +
        $"Vendor: {storageInformation.VendorType}";

    /// <summary>
    /// Same format as the overload above, so both log shapes read alike.
    /// </summary>
    private static string GetStorageType(this StorageInformation storageInformation) =>
        $"Protocol: {storageInformation.ProtocolType}, " +
        $"Vendor: {storageInformation.VendorType}";
}
