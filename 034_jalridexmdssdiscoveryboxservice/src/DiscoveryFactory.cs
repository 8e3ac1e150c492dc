using jalridex.mdcs.common;
using System;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The factory for constructing a discovery instance.
	/// </summary>
	internal sealed class DiscoveryFactory : IDiscoveryFactory
	{
		/// <summary>
		/// The singe object retriever.
		/// </summary>
		private readonly ISingleObjectRetriever _singleObjectRetriever;

		/// <summary>
		/// The retriever for a folder.
		/// </summary>
		private readonly IObjectsRetriever _objectsRetriever;

		/// <summary>
		/// The processor for a discovered Box object.
		/// </summary>
		private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

		/// <summary>
		/// The factory for rtp discovery.
		/// </summary>
		private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;

		/// <summary>
		/// The helper for locating a directory.
		/// </summary>
		private readonly IDirectoryDiscoveryHelper _directoryDiscoveryHelper;

		/// <summary>
		/// The helper for client.
		/// </summary>
		private readonly IBoxClientHelper _boxClientHelper;
		private readonly IObjectEntryHandler _objectEntryHandler;

		/// <summary>
		/// Initializes a new instance of <see cref="DiscoveryFactory"/>.
		/// </summary>
		/// <param name="singleObjectRetriever"></param>
		/// <param name="objectsRetriever"></param>
		/// <param name="objectDiscoveredHandler"></param>
		/// <param name="rtpDiscoveryFactory"></param>
		/// <param name="directoryDiscoveryHelper"></param>
		/// <param name="boxClientHelper"></param>
		public DiscoveryFactory(
			ISingleObjectRetriever singleObjectRetriever,
			IObjectsRetriever objectsRetriever,
			IObjectDiscoveredHandler objectDiscoveredHandler,
			IRtpDiscoveryFactory rtpDiscoveryFactory,
			IDirectoryDiscoveryHelper directoryDiscoveryHelper,
			IBoxClientHelper boxClientHelper,
			IObjectEntryHandler objectEntryHandler)
		{
			// All six dependencies are checked here, so every strategy built later gets non-null
			// collaborators.
			_singleObjectRetriever = singleObjectRetriever ??
									 throw new ArgumentNullException(nameof(singleObjectRetriever));
			_objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
			_objectDiscoveredHandler = objectDiscoveredHandler ??
									   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
			_rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
			_directoryDiscoveryHelper = directoryDiscoveryHelper ??
										throw new ArgumentNullException(nameof(directoryDiscoveryHelper));
			_boxClientHelper = boxClientHelper ?? throw new ArgumentNullException(nameof(boxClientHelper));
			_objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
		}

		/// <summary>
		/// Creates the discovery for a specific Box storage dir.
		/// </summary>
		/// <param name="scanType"></param>
		/// <param name="discoveryInformation"></param>
		/// <returns></returns>
		public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
		{
			// Single-object rediscovery is checked before the scan type, so it wins for any scan
			// type, including real time. Instant and Scheduled share the folder walk. Real time
			// is handed to a second factory that picks polling or event-based. Any other scan type
			// throws.
			return discoveryInformation.IsObjectRediscovery()
					   ? new Rediscovery(_singleObjectRetriever, _objectDiscoveredHandler, _boxClientHelper)
					   : scanType switch
						 {
							 ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_objectsRetriever,
																				_objectDiscoveredHandler,
																				_directoryDiscoveryHelper,
																				_boxClientHelper,
																				_objectEntryHandler),
							 ScanTypeMessage.RealTime   => new RtpDiscovery(_rtpDiscoveryFactory),
							 _                          => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
						 };
		}
	}
}
