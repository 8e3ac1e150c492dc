/*
 * Lists Azure Blob containers for one configured storage and turns them into storage locations.
 * Both methods build a container request from the factory and pass it the storage's credentials
 * along with a filter. A RequestFailedException is logged with the storage name and replaced by
 * UnableToRetrieveLocationsFromStorageException, which carries only the message text. The name
 * lookup uses the container name as the filter and then requires an exact match.
 */
using System.Linq;
using Azure;
using jalridex.mdcs.storages;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.azureblob;

public sealed class AzureBlobContainersRetriever : IStorageLocationsRetriever
{
    private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;
    private readonly AzureBlobStorage _azureBlobStorage;
        
    /// <summary>
    /// Both dependencies are required; a null argument throws ArgumentNullException at
    /// construction.
    /// </summary>
    public AzureBlobContainersRetriever(IAzureBlobRequestsFactory azureBlobRequestsFactory, AzureBlobStorage azureBlobStorage)
    {
        _azureBlobRequestsFactory = azureBlobRequestsFactory ?? throw new ArgumentNullException(nameof(azureBlobRequestsFactory));
        _azureBlobStorage = azureBlobStorage ?? throw new ArgumentNullException(nameof(azureBlobStorage));
    }

    public async Task<IEnumerable<StorageLocation>> RetrieveStorageLocations(string filter,
        CancellationToken cancellationToken = default)
    {
        try
        {
            IEnumerable<BlobContainerItem> containerItems = await _azureBlobRequestsFactory.CreateContainerRequest()
                .ListContainers(_azureBlobStorage.StorageCredentials, filter, cancellationToken)
                .ConfigureAwait(false);

            // Select is lazy, so ToStorageLocation runs only when the caller enumerates the
            // result, after this try block has already exited.
            return containerItems.Select(item => item.ToStorageLocation());
        }
        catch (RequestFailedException exception)
        {
            string errorMessage =
                $"Unable to retrieve containers with filter ({filter}) for storage ({_azureBlobStorage.Name}): {exception.Message}";
            ServiceLogger.LogException(LoggerName.AzureBlob, errorMessage, exception, LogLevel.Error);
            throw new UnableToRetrieveLocationsFromStorageException(errorMessage);
        }
    }

    public async Task<string> RetrieveStorageLocationNameById(string containerName,
        CancellationToken cancellationToken = default)
    {
        string errorMessage = $"Unable to retrieve container ({containerName}) from storage ({_azureBlobStorage.Name})";

        try
        {
            IEnumerable<BlobContainerItem> containers = await _azureBlobRequestsFactory.CreateContainerRequest()
                .ListContainers(_azureBlobStorage.StorageCredentials, containerName, cancellationToken)
                .ConfigureAwait(false);

            BlobContainerItem? container =
                containers.FirstOrDefault(item => string.Equals(item.Name, containerName));

            if (container == null)
            {
                // This is not a RequestFailedException, so it leaves the method without passing
                // through the logging handler below.
                throw new UnableToRetrieveLocationsFromStorageException(errorMessage + " - Container not found");
            }

            return container.Name;
        }
        catch (RequestFailedException exception)
        {
            // The base message is built before the try, so this branch only appends the service's
            // message text.
            errorMessage += " - " + exception.Message;
            ServiceLogger.LogException(LoggerName.AzureBlob, errorMessage, exception, LogLevel.Error);
            throw new UnableToRetrieveLocationsFromStorageException(errorMessage);
        }
    }
}
