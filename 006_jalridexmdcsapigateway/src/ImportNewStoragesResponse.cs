/*
 * Result of checking an imported storage: accepted, clashing on name, or already present by Id.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class ImportNewStoragesResponse
{
    internal enum ImportedStorageResult
    {
        Success,
        SameStorageName,
        StorageExists,
    }

    internal ImportedStorageResult StorageResult { get; init; }
}
