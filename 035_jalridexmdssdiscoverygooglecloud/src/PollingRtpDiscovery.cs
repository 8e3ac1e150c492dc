/*
 * Runs one polling pass of real-time discovery over a Google Cloud bucket. It opens a storage
 * client from the message's credentials and walks the objects page by page through the objects
 * retriever, collecting every subfolder the retriever reports. Objects last modified before the
 * real-time start date are only logged. Objects modified at or after it, and past the cooldown,
 * are handed to the object-discovered handler. The pass returns a Completed result that carries
 * the collected subfolders.
 */
using Google.Apis.Storage.v1.Data;
using Google.Cloud.Storage.V1;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;
using Serilog;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class PollingRtpDiscovery : IRtpDiscovery
{
	private readonly IGoogleCloudClientFactory _clientFactory;
	private readonly IObjectsRetriever _objectsRetriever;
	private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
	private readonly ICommonLogAggregator _commonLogAggregator;

	public PollingRtpDiscovery(IGoogleCloudClientFactory clientFactory,
		IObjectsRetriever objectsRetriever,
		IObjectDiscoveredHandler objectDiscoveredHandler,
		ICommonLogAggregator commonLogAggregator)
	{
		_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
		_objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
		_objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
		_commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
	}

	public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// This is a direct cast, so a storage message of another type throws InvalidCastException
		// here. That happens before the try block and is not wrapped in DiscoveryException.
		GoogleCloudStorageMessage googleStorageMessage = (GoogleCloudStorageMessage)storageMessage;

		using StorageClient storageClient = await _clientFactory.CreateGoogleCloudClient(googleStorageMessage.GoogleCloudStorageCredentials, cancellationToken)
			.ConfigureAwait(false);

		// Declared outside the try block so the return statement after it can pass on the
		// collected subfolders.
		List<string> subFolders;
		try
		{
			subFolders = new List<string>();
			await foreach ((IEnumerable<Google.Apis.Storage.v1.Data.Object> storageObjectsEnum, IEnumerable<string> objectSubFolders) in _objectsRetriever.GetObjectsRecursive(storageClient,
				               googleStorageMessage, discoveryInformation, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
			{
				cancellationToken.ThrowIfCancellationRequested();

				subFolders.AddRange(objectSubFolders);

				// Materialized because each page is enumerated twice: once to log older objects
				// and once to process the rest.
				List<Google.Apis.Storage.v1.Data.Object> storageObjectsList = storageObjectsEnum.ToList();

				await LogOlderNotProcessedObjects(scanMessage, storageObjectsList, storageMessage, cancellationToken).ConfigureAwait(false);

				// An object modified exactly at the start date passes this filter and is not
				// counted as older.
				foreach (Google.Apis.Storage.v1.Data.Object storageObject in storageObjectsList.Where(o => WasModifiedAfterRtpStartTime(o, scanMessage)))
				{
					cancellationToken.ThrowIfCancellationRequested();

					try
					{
						await _objectDiscoveredHandler
							.HandleObjectDiscoveryFinished(storageObject, googleStorageMessage, scanMessage, ObjectDiscoveryType.Discovery, null, cancellationToken)
							.ConfigureAwait(false);
					}
					catch (ObjectDiscoveryException odEx)
					{
						// A failure on one object is logged and the loop moves on to the next
						// object; the exception is not rethrown.
						TemplateLog storageLogInfo = storageMessage.GetLogInfo();
						TemplateLog scanLogInfo = scanMessage.GetLogInfo();
						TemplateLog objectLogInfo = storageObject.GetLogInfo();

						Log.Error(odEx, $"Exception while processing Google Cloud object {objectLogInfo.Template} from storage {storageLogInfo.Template} in RTP scan {scanLogInfo.Template}",
							objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
					}
				}
			}
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			// Other errors from the retriever or the handler are wrapped. Cancellation passes
			// through unwrapped, so DiscoveryService reports it as Cancelled instead of Failed.
			throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", ex);
		}

		return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed),
			discoveryInformation.GetFolderDetails(), subFolders);
	}

	/// <summary>
	/// Example: with a start date of 09:00, an object modified at 09:05 passes the first test but
	/// is skipped while CooldownHasPassed, called with the current UTC time, 09:05 and 10, still
	/// returns false.
	/// </summary>
	private static bool WasModifiedAfterRtpStartTime(Google.Apis.Storage.v1.Data.Object storageObject, ScanMessage scanMessage)
	{
		DateTime lastModifiedTime = storageObject.GetLastModifiedTime();

		return lastModifiedTime >= scanMessage.ScanConfig.RealTimeScanConfig.StartDate &&
		       DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, lastModifiedTime, 10);
	}

	private async Task LogOlderNotProcessedObjects(ScanMessage scanMessage, IEnumerable<Google.Apis.Storage.v1.Data.Object> storageObjects, StorageMessage storageMessage,
		CancellationToken cancellationToken)
	{
		IEnumerable<Google.Apis.Storage.v1.Data.Object> oldStorageObjects = storageObjects.Where(storageObject =>
			storageObject.GetLastModifiedTime() < scanMessage.ScanConfig.RealTimeScanConfig.StartDate);

		foreach (Google.Apis.Storage.v1.Data.Object oldStorageObject in oldStorageObjects)
		{
			cancellationToken.ThrowIfCancellationRequested();

			string message =
				$"Object ({oldStorageObject.Name}, {oldStorageObject.Size}) was added before Real Time Processing started on {scanMessage.ScanConfig.RealTimeScanConfig.StartDate}";
			// ShouldLog is asked before the Size check, so objects with no size still go through
			// the aggregator but are never written to the log.
			string logId = scanMessage.Id + oldStorageObject.Name;

			if (!await _commonLogAggregator.ShouldLog(logId, nameof(LogOlderNotProcessedObjects), message, cancellationToken).ConfigureAwait(false))
			{
				continue;
			}

			if (oldStorageObject.Size is null)
			{
				continue;
			}

			TemplateLog storageLogInfo = storageMessage.GetLogInfo();
			TemplateLog objectLogInfo = oldStorageObject.GetLogInfo();

			// The doubled braces survive interpolation as the {realTimeScanStartDate} placeholder,
			// which the start date appended last fills.
			Log.Information(
				$"Object {objectLogInfo.Template} from storage {storageLogInfo.Template} was added before Real Time Processing started on {{realTimeScanStartDate}}",
				objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Append(scanMessage.ScanConfig.RealTimeScanConfig.StartDate).ToArray());
		}
	}
}
