/*
 * Real-time discovery for Azure Blob. For each container it first calls
 * ProcessFailedAndCancelledFilesDuringRtpScan, then lists non-archived blobs. It keeps only blobs
 * modified on or after the configured start date whose cooldown has passed. Each kept blob goes
 * through CreateFileIdentity with isFromRealTime set, and only blobs for which that returns true
 * are processed as discovered files; the rest are logged as already processed. Blobs older than
 * the start date are only logged, and log lines are written only when the aggregator's ShouldLog
 * allows.
 */
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class AzureBlobNewFilesDiscovery : AzureBlobDiscovery
{
	/// <summary>
	/// A separate copy of the storage is kept here because the base field is private; the
	/// start-date filters and the core pool id read ScanConfig from it.
	/// </summary>
	private readonly AzureBlobStorage _azureBlobStorage;

	private readonly ILogAggregator _azureBlobLogAggregator;

	public AzureBlobNewFilesDiscovery(IAzureBlobRequestsFactory azureBlobRequestsFactory, AzureBlobStorage azureBlobStorage, IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService, ILogAggregator logAggregator, IFileIdentityServiceFactory fileIdentityServiceFactory, IScanCacheManager scanCacheManager)
		: base(azureBlobRequestsFactory, azureBlobStorage, eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
	{
		_azureBlobStorage = azureBlobStorage ?? throw new ArgumentNullException("azureBlobStorage");
		_azureBlobLogAggregator = logAggregator;
	}

	protected override async Task StartDiscoveryProcess(Scan scan, string containerName, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// This runs on every container pass, before any listing, so it still happens when the
		// listing that follows fails.
		await ProcessFailedAndCancelledFilesDuringRtpScan(scan, _azureBlobStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobs = await GetNonArchivedBlobs(containerName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		IEnumerable<AzureBlobFile> enumerable = await FilterFiles(blobs, scan, containerName, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		foreach (AzureBlobFile item in enumerable)
		{
			await ProcessDiscoveredFile(item, scan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
		}
	}

	private async Task<IEnumerable<AzureBlobFile>> FilterFiles(IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobItems, Scan scan, string containerName, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();
		// The list is materialised once because it is enumerated twice: once for the old-file log
		// and once for the date filter.
		List<Azure.Storage.Blobs.Models.BlobItem> list = blobItems.ToList();
		LogOlderNotProcessedFiles(list, containerName);
		IEnumerable<Azure.Storage.Blobs.Models.BlobItem> createdAndModifiedFilesAfterStartingDate = GetCreatedAndModifiedFilesAfterStartingDate(list);
		List<AzureBlobFile> filteredNewAzureBlobFiles = new List<AzureBlobFile>();
		foreach (Azure.Storage.Blobs.Models.BlobItem item in createdAndModifiedFilesAfterStartingDate)
		{
			AzureBlobFile azureBlobFile = item.ToAzureBlobFile(containerName);
			// A false result is treated as already processed, and that blob is left out of the
			// returned list.
			if (!(await CreateFileIdentity(azureBlobFile, scan.StorageId, isFromRealTime: true, cancellationToken).ConfigureAwait(continueOnCapturedContext: false)))
			{
				LogAlreadyProcessedFile(azureBlobFile);
			}
			else
			{
				filteredNewAzureBlobFiles.Add(azureBlobFile);
			}
		}
		return filteredNewAzureBlobFiles;
	}

	private IEnumerable<Azure.Storage.Blobs.Models.BlobItem> GetCreatedAndModifiedFilesAfterStartingDate(IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobItems)
	{
		// The >= comparison keeps a blob modified exactly at StartDate. A blob past the date can
		// still be held back by the cooldown check and is picked up on a later pass once the
		// cooldown has passed.
		return blobItems.Where((Azure.Storage.Blobs.Models.BlobItem blob) => GetLastModifiedDate(blob) >= _azureBlobStorage.ScanConfig.NewFilesScanConfig.StartDate && DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, GetLastModifiedDate(blob), 10));
	}

	private IEnumerable<Azure.Storage.Blobs.Models.BlobItem> GetCreatedAndModifiedFilesBeforeStartingDate(IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobItems)
	{
		return blobItems.Where((Azure.Storage.Blobs.Models.BlobItem blob) => GetLastModifiedDate(blob) < _azureBlobStorage.ScanConfig.NewFilesScanConfig.StartDate);
	}

	private static DateTime GetLastModifiedDate(Azure.Storage.Blobs.Models.BlobItem blob)
	{
		// LastModified is preferred, then CreatedOn. A blob with neither gets the current UTC
		// time, so it counts as on or after any StartDate in the past.
		return blob.Properties.LastModified?.UtcDateTime ?? blob.Properties.CreatedOn?.UtcDateTime ?? DateTime.UtcNow;
	}

	private void LogAlreadyProcessedFile(AzureBlobFile azureBlobFile)
	{
		string text = $"File {azureBlobFile.BlobName} (Container: {azureBlobFile.ContainerName}; Hash: {azureBlobFile.Hash}) already processed";
		if (_azureBlobLogAggregator.ShouldLog(text))
		{
			ServiceLogger.Log(LoggerName.None, text);
		}
	}

	private void LogOlderNotProcessedFiles(IEnumerable<Azure.Storage.Blobs.Models.BlobItem> blobItems, string containerName)
	{
		foreach (Azure.Storage.Blobs.Models.BlobItem createdAndModifiedFilesBeforeStartingDate in GetCreatedAndModifiedFilesBeforeStartingDate(blobItems))
		{
			// This line uses the blob's ETag as the hash, whereas LogAlreadyProcessedFile prints
			// the AzureBlobFile's Hash.
			string text = $"File {createdAndModifiedFilesBeforeStartingDate.Name} (Container: {containerName}, Hash: {createdAndModifiedFilesBeforeStartingDate.Properties?.ETag}," + $"Size: {createdAndModifiedFilesBeforeStartingDate.Properties?.ContentLength}) was added before " + $"Real Time Processing started on {_azureBlobStorage.ScanConfig.NewFilesScanConfig.StartDate}";
			if (_azureBlobLogAggregator.ShouldLog(text))
			{
				ServiceLogger.Log(LoggerName.None, text);
			}
		}
	}
}
