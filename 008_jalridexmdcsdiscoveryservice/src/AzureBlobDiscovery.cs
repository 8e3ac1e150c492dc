/*
 * Shared base for the Azure Blob discovery variants. It lists blobs in one container or in every
 * container of the account, drops archived blobs (and empty ones when configured), and turns each
 * chosen blob into a File record. Subclasses pick which blobs to take in StartDiscoveryProcess.
 * Storage-wide discovery calls it once per container, and file discovery calls it with an empty
 * container name. For each chosen blob, ProcessDiscoveredFile saves the record, writes it to the
 * process log and the service log, then publishes a FileDiscoveredEvent carrying the account
 * credentials and the container name.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.@file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal abstract class AzureBlobDiscovery : StorageDiscovery
{
	private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;

	private readonly AzureBlobStorage _azureBlobStorage;

	/// <summary>
	/// Receives the container to scan. StartFileDiscovery passes an empty string here, and the
	/// process-a-file subclass ignores the name and uses the blob held in its details.
	/// </summary>
	protected abstract Task StartDiscoveryProcess(Scan scan, string containerName, CancellationToken cancellationToken);

	protected AzureBlobDiscovery(IAzureBlobRequestsFactory azureBlobRequestsFactory, AzureBlobStorage azureBlobStorage, IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService, IFileIdentityServiceFactory fileIdentityServiceFactory, IScanCacheManager scanCacheManager)
		: base(eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
	{
		_azureBlobRequestsFactory = azureBlobRequestsFactory ?? throw new ArgumentNullException("azureBlobRequestsFactory");
		_azureBlobStorage = azureBlobStorage ?? throw new ArgumentNullException("azureBlobStorage");
	}

	protected override Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken = default(CancellationToken))
	{
		// The cancellation check runs first, so callers get OperationCanceledException either way:
		// from the token if it is cancelled, otherwise from the explicit throw, because webhook
		// discovery is not offered for this storage type.
		cancellationToken.ThrowIfCancellationRequested();
		throw new OperationCanceledException("Azure Blob does not support WebHookObjectDiscovery");
	}

	protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default(CancellationToken))
	{
		cancellationToken.ThrowIfCancellationRequested();
		// Storage discovery goes through container selection, while file discovery below skips it.
		await DiscoverAzureBlobContent(scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default(CancellationToken))
	{
		cancellationToken.ThrowIfCancellationRequested();
		// An empty container name is passed, so DiscoverAzureBlobContent and the container listing
		// are bypassed on this path.
		await StartDiscoveryProcess(scan, string.Empty, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected override async Task PublishFileDiscoveredEvent(FileBase fileBase, string corePoolId, CancellationToken cancellationToken = default(CancellationToken))
	{
		// The event carries the credentials and container a consumer needs to reach the blob, with
		// RetryCount starting at 0. The cast holds for files built by CreateFileEntry, which
		// always sets an AzureBlobFileSource.
		await base.EventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
		{
			FileId = fileBase.Id,
			FileDownloadInformation = new AzureBlobFileDownloadInformation
			{
				AzureBlobCredentials = _azureBlobStorage.StorageCredentials,
				ContainerName = ((AzureBlobFileSource)fileBase.FileSource).Container
			},
			RetryCount = 0,
			CorePoolId = corePoolId
		}, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected async Task ProcessDiscoveredFile(AzureBlobFile discoveredFile, Scan scan, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// GetFileId is an override point: the process-a-file subclass returns an existing database
		// id instead of a new one.
		File file = CreateFileEntry(discoveredFile, GetFileId(), scan);
		// The record is saved before the logs and before the event is published, so the file
		// already exists in the database when the event goes out.
		await AddFileToDatabase(file, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		await base.ProcessLogService.LogFileDiscoveredEvent(file, scan, _azureBlobStorage, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		StorageDiscovery.LogFileDiscovered(file);
		await PublishFileDiscoveredEvent(file, _azureBlobStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected async Task<bool> CreateFileIdentity(AzureBlobFile item, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default(CancellationToken))
	{
		cancellationToken.ThrowIfCancellationRequested();
		return await base.FileIdentityServiceFactory.CreateAzureBlobFileIdentityService().CreateFileIdentity(item, storageId, isFromRealTime, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	protected async Task<IEnumerable<Azure.Storage.Blobs.Models.BlobItem>> GetNonArchivedBlobs(string containerName, CancellationToken cancellationToken)
	{
		try
		{
			return FilterBlobs(await GetBlobsInContainer(containerName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false));
		}
		catch (Azure.RequestFailedException exception)
		{
			// Azure request failures from listing are rewrapped with the container and account
			// name plus the original message.
			throw new StorageDiscoveryException("Listing blobs in container " + containerName + " from storage account " + _azureBlobStorage.StorageCredentials.StorageAccount + " failed: " + exception.Message, exception);
		}
	}

	private static IEnumerable<Azure.Storage.Blobs.Models.BlobItem> FilterBlobs(IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobItems)
	{
		// Archived blobs are always dropped. With ShouldIgnoreEmptyObjects set, a blob with null
		// Properties or null ContentLength is dropped too, because the lifted comparison with 0 is
		// false.
		IEnumerable<Azure.Storage.Blobs.Models.BlobItem> source = blobItems.Where((Azure.Storage.Blobs.Models.BlobItem blobItem) => !blobItem.IsArchived());
		if (!EnvironmentVariable.ShouldIgnoreEmptyObjects)
		{
			return source;
		}
		return source.Where((Azure.Storage.Blobs.Models.BlobItem blobItem) => blobItem.Properties?.ContentLength > 0);
	}

	private async Task<IEnumerable<Azure.Storage.Blobs.Models.BlobItem>> GetBlobsInContainer(string containerName, CancellationToken cancellationToken)
	{
		return await _azureBlobRequestsFactory.CreateContainerRequest().ListBlobsInContainer(_azureBlobStorage.StorageCredentials, containerName, null, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
	}

	private static File CreateFileEntry(AzureBlobFile item, string fileId, Scan scan)
	{
		// ProcessingState starts as InProgress and DiscoveryStarted is stamped with the current
		// UTC time. Name, path, hash, size and dates are copied from the AzureBlobFile.
		return new File
		{
			Id = fileId,
			ScanId = scan.Id,
			FileOwner = FileOwner.AzureBlobFileOwner(),
			Progress = new Progress(),
			Name = item.Name,
			Path = item.Path,
			Hash = item.Hash,
			Size = item.Size,
			ProcessingState = ProcessingState.InProgress,
			Created = item.CreatedDate,
			LastModified = item.LastModifiedDate,
			DiscoveryStarted = DateTime.UtcNow,
			FileProcessingDetails = FileProcessingDetails.Default,
			FileSource = new AzureBlobFileSource
			{
				Container = item.ContainerName,
				BlobType = item.BlobType
			}
		};
	}

	private async Task DiscoverAzureBlobContent(Scan scan, CancellationToken cancellationToken)
	{
		// A configured container limits discovery to that one container. Otherwise every container
		// in the account is listed and scanned one after another.
		if (!string.IsNullOrWhiteSpace(_azureBlobStorage.Source.Container))
		{
			await StartDiscoveryProcess(scan, _azureBlobStorage.Source.Container, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			return;
		}
		try
		{
			IEnumerable<Azure.Storage.Blobs.Models.BlobContainerItem> enumerable = await _azureBlobRequestsFactory.CreateContainerRequest().ListContainers(_azureBlobStorage.StorageCredentials, null, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			// Containers are handled sequentially, so an exception from one container stops the
			// remaining ones.
			foreach (Azure.Storage.Blobs.Models.BlobContainerItem item in enumerable)
			{
				await StartDiscoveryProcess(scan, item.Name, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
		catch (Azure.RequestFailedException exception)
		{
			// This message reports the Azure ErrorCode, while the blob-listing message reports the
			// exception message text.
			throw new StorageDiscoveryException("Listing containers from storage account " + _azureBlobStorage.StorageCredentials.StorageAccount + " failed: " + exception.ErrorCode, exception);
		}
	}
}
