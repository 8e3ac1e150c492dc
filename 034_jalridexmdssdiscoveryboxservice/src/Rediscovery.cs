/*
 * Re-examines one previously discovered Box file. It reads object metadata from the discovery
 * information, gets a client acting as the user stored in that metadata, fetches the file by path
 * and id, and hands it to the discovered-object handler. Missing or unparsable metadata, and a
 * file that no longer comes back, end quietly with the same result. Only ObjectDiscoveryException
 * is caught, logged and reported as a rediscovery failure; other exceptions reach the caller.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Serilog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The discovery for a specific Box object.
	/// </summary>
	internal sealed class Rediscovery : IDiscovery
	{
		/// <summary>
		/// The retriever for a Box object.
		/// </summary>
		private readonly ISingleObjectRetriever _singleObjectRetriever;

		/// <summary>
		/// The processor for a discovered Box object.
		/// </summary>
		private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
		
		/// <summary>
		/// The helper for the box client.
		/// </summary>
		private readonly IBoxClientHelper _boxClientHelper;

		/// <summary>
		/// Initializes a new instance of <see cref="Rediscovery"/>.
		/// </summary>
		/// <param name="singleObjectRetriever"></param>
		/// <param name="objectDiscoveredHandler"></param>
		/// <param name="boxClientHelper"></param>
		public Rediscovery(
			ISingleObjectRetriever singleObjectRetriever,
			IObjectDiscoveredHandler objectDiscoveredHandler,
			IBoxClientHelper boxClientHelper)
		{
			_singleObjectRetriever = singleObjectRetriever ??
									 throw new ArgumentNullException(nameof(singleObjectRetriever));
			_objectDiscoveredHandler = objectDiscoveredHandler ??
									   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
			_boxClientHelper = boxClientHelper ?? throw new ArgumentNullException(nameof(boxClientHelper));
		}

		/// <summary>
		/// Starts the re-discovery of an object.
		/// </summary>
		/// <param name="storageMessage"></param>
		/// <param name="scanMessage"></param>
		/// <param name="discoveryInformation"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
			StorageMessage storageMessage,
			AccountMessage accountMessage,
			ScanMessage scanMessage,
			DiscoveryInformation discoveryInformation,
			WorkflowMessage workflowMessage,
			CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Built up front and returned on every path, failures included, so callers get a
			// file-discovered outcome unless an exception escapes.
			var result = DiscoveryRequestFinishedInformation.FileDiscovered(discoveryInformation);

			// Only object-based information carries metadata; directory or other information ends
			// here.
			if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation ||
				string.IsNullOrWhiteSpace(objectDiscoveryInformation.ObjectMetadata))
			{
				return result;
			}

			var objectInformation =
				JsonParser<ObjectInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata);

			if (objectInformation is null)
			{
				return result;
			}

			// ObjectStorageMetadata is a second JSON string nested inside the first, holding the
			// Box user id and object id used below.
			var objectStorageMetadata =
				JsonParser<BoxObjectStorageMetadata>.Deserialize(objectInformation.ObjectStorageMetadata);

			if (objectStorageMetadata is null)
			{
				return result;
			}

			var objectInformationLogData = objectInformation.GetLogInfo();
			try
			{
				// A direct cast, so a storage message of another type throws InvalidCastException,
				// which the catch block below does not handle.
				var boxStorageMessage = (BoxStorageMessage)storageMessage;

				// The user id from the metadata decides which user the client acts as and which
				// BoxUser is passed to the handler.
				var (userClient, user) = await _boxClientHelper.GetUserClientAndUser(
					boxStorageMessage,
					objectStorageMetadata.UserId,
					cancellationToken);

				BoxFile? boxFile = await _singleObjectRetriever.GetSingleObject(
					userClient,
					boxStorageMessage,
					objectInformation.Path,
					objectStorageMetadata.ObjectId,
					cancellationToken).ConfigureAwait(false);

				// A null result is logged as empty and treated as finished, not as a failure.
				if (boxFile is null)
				{
					Log.Information(objectInformationLogData.Template + " is empty.",
									objectInformationLogData.DataObjects);
					return result;
				}

				// The discovery type carried by the information takes precedence, and Rediscovery
				// is used only when it is absent; objectInformation.Id is passed last as the id of
				// the object being rediscovered.
				await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(
					userClient,
					boxFile,
					user,
					scanMessage,
					boxStorageMessage.BoxStorageSource.FolderPath,
					type: discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery,
					cancellationToken,
					objectInformation.Id).ConfigureAwait(false);
			}
			catch (ObjectDiscoveryException exception)
			{
				// Log data is gathered only on failure. The three templates are joined into one
				// message and their argument arrays are concatenated in the same order, so the
				// placeholders line up with their values.
				var storageMessageLogData = storageMessage.GetLogInfo();
				var scanMessageLogData = scanMessage.GetLogInfo();
				
				Log.Error(
					exception,
					$"Exception while processing Box object {objectInformationLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}.",
					objectInformationLogData.DataObjects.Concat(storageMessageLogData.DataObjects).Concat(scanMessageLogData.DataObjects).ToArray());

				// The failure is reported with the path and hash from the stored metadata, because
				// the Box file may never have been fetched.
				await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(
					scanMessage,
					new ObjectDiscoveryFailedInformation(
						objectInformation.Path,
						objectInformation.Hash),
					type: ObjectDiscoveryFailedType.Rediscovery,
					exception.Message,
					cancellationToken).ConfigureAwait(false);
			}

			return result;
		}
	}
}
