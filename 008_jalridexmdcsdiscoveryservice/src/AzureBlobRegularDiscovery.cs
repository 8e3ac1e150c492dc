/*
 * Full-scan discovery for Azure Blob. For one container it lists every non-archived blob, and only
 * non-empty ones when that setting is on. It creates a file identity for each blob and processes
 * it as discovered, one blob at a time.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class AzureBlobRegularDiscovery : AzureBlobDiscovery
{
	public AzureBlobRegularDiscovery(IAzureBlobRequestsFactory azureBlobRequestsFactory, AzureBlobStorage azureBlobStorage, IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService, IFileIdentityServiceFactory fileIdentityServiceFactory, IScanCacheManager scanCacheManager)
		: base(azureBlobRequestsFactory, azureBlobStorage, eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
	{
	}

	protected override async Task StartDiscoveryProcess(Scan scan, string containerName, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		IEnumerable<Azure.Storage.Blobs.Models.BlobItem> enumerable = await GetNonArchivedBlobs(containerName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		foreach (Azure.Storage.Blobs.Models.BlobItem blobItem in enumerable)
		{
			AzureBlobFile azureBlobFile = blobItem.ToAzureBlobFile(containerName);
			// Unlike the real-time variant, the result is ignored, so blobs whose identity already
			// exists are still saved and published again.
			await CreateFileIdentity(azureBlobFile, scan.StorageId, isFromRealTime: false, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			await ProcessDiscoveredFile(azureBlobFile, scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		}
	}
}
