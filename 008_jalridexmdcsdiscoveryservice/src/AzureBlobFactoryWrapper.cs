/*
 * Maps each discovery mode to the matching Azure Blob discovery object built by the injected
 * factory: regular scans, new-file scans and single-file processing.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class AzureBlobFactoryWrapper : StorageHandler
{
	private readonly IAzureBlobDiscoveryFactory _azureBlobDiscoveryFactory;

	public AzureBlobFactoryWrapper(IAzureBlobDiscoveryFactory azureBlobDiscoveryFactory)
	{
		_azureBlobDiscoveryFactory = azureBlobDiscoveryFactory ?? throw new ArgumentNullException("azureBlobDiscoveryFactory");
	}

	protected override IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default(CancellationToken))
	{
		// The casts throw InvalidCastException if the storage is not an AzureBlobStorage, or if
		// the details passed to CreateProcessAFileDiscovery are not AzureBlobFileDiscoveryDetails.
		return _azureBlobDiscoveryFactory.CreateAzureBlobRegularDiscovery((AzureBlobStorage)storage);
	}

	protected override IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default(CancellationToken))
	{
		return _azureBlobDiscoveryFactory.CreateAzureBlobNewFilesDiscovery((AzureBlobStorage)storage);
	}

	protected override IStorageDiscovery CreateProcessAFileDiscovery(Storage storage, FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default(CancellationToken))
	{
		return _azureBlobDiscoveryFactory.CreateAzureBlobProcessFileDiscovery((AzureBlobStorage)storage, (AzureBlobFileDiscoveryDetails)discoveryDetails);
	}
}
