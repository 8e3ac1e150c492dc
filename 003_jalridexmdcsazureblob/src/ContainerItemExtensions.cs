using Azure.Storage.Blobs.Models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.azureblob;

/// <summary>
/// Provides extension methods for the BlobContainerItem class.
/// </summary>
internal static class ContainerItemExtensions
{
    /// <summary>
    /// Converts a BlobContainerItem object to a StorageLocation object.
    /// </summary>
    /// <param name="item">The BlobContainerItem object to convert.</param>
    /// <returns>The converted StorageLocation object.</returns>
    public static StorageLocation ToStorageLocation(this BlobContainerItem item)
    {
        return new StorageLocation
        {
            Id = item.Name,
            Name = item.Name,
            IsAvailable = !item.IsLeased()
        };
    }

    /// <summary>
    /// Checks if the container item is leased.
    /// </summary>
    /// <param name="item">The container item to check.</param>
    /// <returns>True if the container item is leased; otherwise, false.</returns>
    private static bool IsLeased(this BlobContainerItem item)
    {
        // A container in the Breaking state is still treated as leased, and so as unavailable.
        return item.Properties.LeaseState is LeaseState.Leased or LeaseState.Breaking;
    }
}
