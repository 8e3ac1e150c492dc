namespace jalridex.mdcs.storages;

/// <summary>
/// Lists the locations (containers, folders) of one storage, the storage being fixed when the retriever is made.
/// </summary>
public interface IStorageLocationsRetriever
{
    Task<IEnumerable<StorageLocation>> RetrieveStorageLocations(string filter, CancellationToken cancellationToken = default);

    Task<string> RetrieveStorageLocationNameById(string locationId, CancellationToken cancellationToken = default);
}
