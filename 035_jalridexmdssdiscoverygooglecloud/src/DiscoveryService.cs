/*
 * Listens on the event bus for Google Cloud storage requests and answers them: discovery runs,
 * connection tests, download-information requests and scan-stop notices. OnStarted must run first,
 * because it is what registers the four handlers. A discovery run deserializes the scan and
 * storage metadata, registers a cancellation token with the request and scan IDs, and delegates to
 * a strategy chosen by scan type. Once the scan message has been read, each exit path reports the
 * run to the finished handler. The scan-stop handler clears tokens through the same cancellation
 * handler that discovery runs register with, which is the only state the handlers share.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.googlecloud;
using Serilog;

namespace jalridex.mdss.discovery.googlecloud.service;

/// <summary>
/// Holds no state beyond its six collaborators; per-run cancellation sources are registered and
/// removed through _cancellationEventHandler using the scan ID and request ID.
/// </summary>
internal sealed class DiscoveryService : IDiscoveryService
{
	private readonly IEventBusServiceWithPresignedUrlSupport _eventBusService;
	private readonly IDiscoveryFactory _discoveryFactory;
	private readonly ICancellationEventHandler _cancellationEventHandler;
	private readonly ITestStorageConnectionService _testStorageConnectionService;
	private readonly IDiscoveryRequestFinishedHandler _discoveryRequestFinishedHandler;
	private readonly IDownloadInformationRetriever _downloadInformationRetriever;

	public DiscoveryService(IEventBusServiceWithPresignedUrlSupport eventBusService, IDiscoveryFactory discoveryFactory, ICancellationEventHandler cancellationEventHandler,
		ITestStorageConnectionService testStorageConnectionService, IDiscoveryRequestFinishedHandler discoveryRequestFinishedHandler,
		IDownloadInformationRetriever downloadInformationRetriever)
	{
		// Each dependency is checked at construction, so a missing registration fails here rather
		// than on the first event.
		_eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
		_discoveryFactory = discoveryFactory ?? throw new ArgumentNullException(nameof(discoveryFactory));
		_cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
		_testStorageConnectionService = testStorageConnectionService ?? throw new ArgumentNullException(nameof(testStorageConnectionService));
		_discoveryRequestFinishedHandler = discoveryRequestFinishedHandler ?? throw new ArgumentNullException(nameof(discoveryRequestFinishedHandler));
		_downloadInformationRetriever = downloadInformationRetriever ?? throw new ArgumentNullException(nameof(downloadInformationRetriever));
	}

	public async Task OnStarted(CancellationToken cancellationToken = default)
	{
		// Checked before any subscription, so a token already cancelled on entry leaves no handler
		// registered.
		cancellationToken.ThrowIfCancellationRequested();

		// Subscriptions are awaited one after another; if one throws, the later ones are never
		// made and the code does not undo the earlier ones.
		await _eventBusService.SubscribeToRequestDiscoveryEvent(RequestDiscoveryEventHandler, cancellationToken).ConfigureAwait(false);
		await _eventBusService.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
		await _eventBusService.SubscribeToRequestTestStorageConnectionEvent(RequestTestStorageRpcEventHandler, cancellationToken).ConfigureAwait(false);
		await _eventBusService.SubscribeToDownloadObjectInformationRpcEvent(RequestGeneratePresignedUrlRpcEventHandler, cancellationToken).ConfigureAwait(false);
	}

	private async Task RequestDiscoveryEventHandler(RequestDiscoveryEvent requestDiscoveryEvent, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// A null result from the helper takes this branch. The finished handler needs the scan
		// message, so this failure is only logged and no finished notification is sent.
		if (DeserializerDataHelper.DeserializeMessage<ScanMessage>(requestDiscoveryEvent.ScanMetadata) is not {} scanMessage)
		{
			Log.Error("Failed to start Google Cloud storage discovery. Scan information cannot be deserialized.");
			return;
		}

		string scanId = scanMessage.Id;

		// Starts out as the failed result with the request's folder details. The early exits below
		// and any non-cancellation exception in the try block therefore report this Failed value.
		var discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(
			requestDiscoveryEvent.DiscoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Failed),
			requestDiscoveryEvent.DiscoveryInformation.GetFolderDetails());

		// A request for another protocol is still answered with the failed result, so the
		// requester learns that the run ended.
		if (requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType != StorageProtocolType.GoogleCloudSdk)
		{
			Log.Error("Trying to start Google Cloud storage discovery for a {storageProtocol} storage type",
				requestDiscoveryEvent.DiscoveryInformation.StorageProtocolType);

			await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
				.ConfigureAwait(false);

			return;
		}

		// WithAccount is applied using the account metadata; a null from either the deserializer
		// or WithAccount takes this branch.
		if (DeserializerDataHelper.DeserializeMessage<GoogleCloudStorageMessage>(requestDiscoveryEvent.StorageMetadata)?.WithAccount(requestDiscoveryEvent.AccountMetadata) is not {} storageMessage)
		{
			Log.Error("Failed to start Google Cloud storage discovery for scan ID {scanId}. Storage information cannot be deserialized.", scanId);

			await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken)
				.ConfigureAwait(false);

			return;
		}

		try
		{
			// Registered under the request ID and scan ID so that ScanStoppedEventHandler and the
			// finally block below can reach it. Discovery observes this source's token instead of
			// the event's token.
			CancellationTokenSource cancellationTokenSource = _cancellationEventHandler.RegisterCancellationToken(requestDiscoveryEvent.Id, scanId, cancellationToken);

			// A null ScanType falls back to the enum's default value through GetValueOrDefault.
			// The account and workflow metadata are parsed here and passed to the strategy
			// unchecked.
			discoveryRequestFinishedInformation = await _discoveryFactory.CreateDiscoveryStrategy(scanMessage.ScanType.GetValueOrDefault(), requestDiscoveryEvent.DiscoveryInformation)
				.StartDiscovery(storageMessage, JsonParser<AccountMessage>.Deserialize(requestDiscoveryEvent.AccountMetadata), scanMessage,
					requestDiscoveryEvent.DiscoveryInformation, JsonParser<WorkflowMessage>.Deserialize(requestDiscoveryEvent.WorkflowMetadata), cancellationTokenSource.Token)
				.ConfigureAwait(false);
			// Reached only on success, so failed and cancelled results never get a folder depth.
			discoveryRequestFinishedInformation.SetFolderDepth(requestDiscoveryEvent.DiscoveryInformation);
		}
		catch (OperationCanceledException)
		{
			// Cancellation replaces the result with a bare Cancelled state and drops the folder
			// details that the failed default carried.
			discoveryRequestFinishedInformation = new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.Cancelled);
		}
		catch (DiscoveryException ex)
		{
			// The storage's log template is spliced into the message template, and its values are
			// passed as the matching positional properties. The result stays Failed.
			TemplateLog storageLogInfo = storageMessage.GetLogInfo();
			Log.Error(ex, "Storage Discovery has failed. Unable to retrieve objects for storage " + storageLogInfo.Template, storageLogInfo.DataObjects);
		}
		catch (Exception ex)
		{
			// Any other error is logged the same way and also leaves the Failed result in place.
			TemplateLog storageLogInfo = storageMessage.GetLogInfo();
			Log.Error(ex, "Storage Discovery for storage " + storageLogInfo.Template + " has failed.", storageLogInfo.DataObjects);
		}
		finally
		{
			// Runs on every outcome of the try block, so the result is reported and the registered
			// token is removed. This call uses the event's token, not the registered one.
			await _discoveryRequestFinishedHandler.HandleDiscoveryRequestFinished(scanMessage, discoveryRequestFinishedInformation, requestDiscoveryEvent.MessagePriority, cancellationToken).ConfigureAwait(false);

			_cancellationEventHandler.RemoveCtFromCancellationMap(scanId, requestDiscoveryEvent.Id, false);
		}
	}

	/// <summary>
	/// Returns FailedToTestStorage when the protocol does not match or the storage metadata cannot
	/// be read; otherwise it returns the test service's response unchanged. Only the protocol
	/// mismatch is logged.
	/// </summary>
	private async Task<StorageValidationRpcResponse> RequestTestStorageRpcEventHandler(RequestTestStorageConnectionRpcEvent requestTestStorageConnectionRpcEvent,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		if (requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType != StorageProtocolType.GoogleCloudSdk)
		{
			Log.Error("Trying to test Google Cloud connection for a {storageProtocol} storage type", requestTestStorageConnectionRpcEvent.TestStorageConnectionInformation.StorageProtocolType);

			return new StorageValidationRpcResponse
			{
				Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage
			};
		}

		if (DeserializerDataHelper.DeserializeMessage<GoogleCloudStorageMessage>(requestTestStorageConnectionRpcEvent.StorageMetadata)?.WithAccount(requestTestStorageConnectionRpcEvent.AccountMetadata) is not { } storageMessage)
		{
			return new StorageValidationRpcResponse
			{
				Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage
			};
		}

		return await _testStorageConnectionService.TestConnection(storageMessage, cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Only a DownloadInformationRetrieveException becomes an Error response; any other exception
	/// from the retriever propagates to the event bus caller.
	/// </summary>
	private async Task<GenerateObjectDownloadInformationRpcResponse> RequestGeneratePresignedUrlRpcEventHandler(
		GenerateDownloadObjectInformationRpcEvent request, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		// Parsed with JsonParser rather than DeserializerDataHelper, unlike the other handlers; a
		// null from parsing or from WithAccount returns Error.
		if (JsonParser<GoogleCloudStorageMessage>.Deserialize(request.StorageMessage)?.WithAccount(request.AccountMetadata) is not { } storageMessage)
		{
			Log.Error("Could not deserialize storage message for {objectPath} in order to generate the download url", request.ObjectPath);

			return new GenerateObjectDownloadInformationRpcResponse { Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Error };
		}

		try
		{
			DownloadObjectInformation downloadObjectInformation =
				await _downloadInformationRetriever.Get(storageMessage, JsonParser<AccountMessage>.Deserialize(request.AccountMetadata),
					new ObjectDownloadMetadata { ObjectPath = request.ObjectPath, ObjectSize = request.ObjectSize }, cancellationToken).ConfigureAwait(false);
			return new GenerateObjectDownloadInformationRpcResponse
			{
				Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Success,
				DownloadObjectInformation = downloadObjectInformation
			};
		}
		catch (DownloadInformationRetrieveException ex)
		{
			TemplateLog storageLogInfo = storageMessage.GetLogInfo();
			// The object path is prepended because {objectName} comes before the storage
			// template's placeholders, and the positional values must follow the same order.
			Log.Error(ex, "Failed to generate download url for {objectName} in storage " + storageLogInfo.Template,
				storageLogInfo.DataObjects.Prepend(request.ObjectPath).ToArray());

			return new GenerateObjectDownloadInformationRpcResponse { Result = GenerateObjectDownloadInformationRpcResponse.ResultType.Error };
		}
	}

	/// <summary>
	/// Works synchronously: it clears every token registered for the scan and returns an already
	/// completed task.
	/// </summary>
	private Task ScanStoppedEventHandler(ScanStoppedEvent scanStoppedEvent, CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		_cancellationEventHandler.RemoveAllCtFromCancellationMap(scanStoppedEvent.ScanId, true);

		return Task.CompletedTask;
	}
}
