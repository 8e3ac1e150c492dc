/*
 * Re-discovers one known blob taken from the discovery details, ignoring the container name. It
 * runs the same identity and ProcessDiscoveredFile path as the other variants. It reuses the
 * stored database file id and replaces the existing record instead of adding a new one.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal sealed class AzureBlobProcessFileDiscovery : AzureBlobDiscovery
{
	private readonly AzureBlobFileDiscoveryDetails _azureBlobDetails;

	public AzureBlobProcessFileDiscovery(IAzureBlobRequestsFactory azureBlobRequestsFactory, AzureBlobStorage azureBlobStorage, IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService, AzureBlobFileDiscoveryDetails azureBlobDetails, IFileIdentityServiceFactory fileIdentityServiceFactory, IScanCacheManager scanCacheManager)
		: base(azureBlobRequestsFactory, azureBlobStorage, eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
	{
		_azureBlobDetails = azureBlobDetails ?? throw new ArgumentNullException("azureBlobDetails");
	}

	protected override string GetFileId()
	{
		return _azureBlobDetails.DbFileId;
	}

	protected override async Task StartDiscoveryProcess(Scan scan, string containerName, CancellationToken cancellationToken)
	{
		// The boolean from CreateFileIdentity is ignored, so the file is processed even when its
		// identity already exists.
		await CreateFileIdentity(_azureBlobDetails.AzureBlobFile, scan.StorageId, isFromRealTime: false, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		await ProcessDiscoveredFile(_azureBlobDetails.AzureBlobFile, scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected override async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
	{
		// Replace is keyed on DbFileId, the same id GetFileId returns, so the new record
		// overwrites the stored one under an unchanged id.
		await base.FileProvider.Replace(_azureBlobDetails.DbFileId, file, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}
}
