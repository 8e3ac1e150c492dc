/*
 * Extension methods that filter a storage collection by name, vendor or account, and that check
 * whether a protocol type's number appears in CommonEnvironmentVariable.EnabledModules.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;



using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Static Constant Helpers")]
internal static class StoragesExtensions {
    /// <summary>
    /// The name comparison ignores case ordinally, so "Backup" and "BACKUP" count as the same name;
    /// an empty collection returns false.
    /// </summary>
    public static bool DoesStorageWithSameNameAlreadyExist(this IEnumerable<StorageMessage> existingStorages, string currentStorageName) => existingStorages.Any(s => string.Equals(s.Name, currentStorageName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// AddRange enumerates the source right away, so the result is a fixed copy, unlike
    /// GetSameAccountStorages, which stays lazy and reruns its filter each time it is enumerated.
    /// </summary>
    public static IEnumerable<StorageMessage> GetSameVendorTypeStorages(this IEnumerable<StorageMessage> existingStorages, VendorType vendorType) {
        List<StorageMessage> result = [];
        result.AddRange(existingStorages.Where(existingStorage => existingStorage.StorageType.VendorType == (int)vendorType));
        return result;
    }

    public static IEnumerable<StorageMessage> GetSameAccountStorages(this IEnumerable<StorageMessage> existingStorages, string accountId) => existingStorages.Where(existingStorage => string.Equals(existingStorage.AccountId, accountId, StringComparison.OrdinalIgnoreCase));

    public static bool IsProtocolTypeEnabled(this ProtocolType protocolType) => CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);

    /// <summary>
    /// The core StorageProtocolType is cast to ProtocolType by numeric value and then checked in
    /// the same way.
    /// </summary>
    public static bool IsProtocolTypeEnabled(this core.infrastructure.StorageProtocolType protocolType) => ((ProtocolType)protocolType).IsProtocolTypeEnabled();
}
