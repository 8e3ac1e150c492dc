using jalridex.mdss.caching;
using System;

namespace jalridex.mdss.discovery.box.service
{
	/// <summary>
	/// The factory for rtp discovery.
	/// </summary>
	internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
	{
		/// <summary>
		/// The retriever for a folder.
		/// </summary>
		private readonly IObjectsRetriever _objectsRetriever;

		/// <summary>
		/// The processor for a discovered Box object.
		/// </summary>
		private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

		/// <summary>
		/// The aggregator for log events.
		/// </summary>
		private readonly ICommonLogAggregator _commonLogAggregator;

		/// <summary>
		/// The helper for locating a directory.
		/// </summary>
		private readonly IDirectoryDiscoveryHelper _directoryDiscoveryHelper;

		/// <summary>
		/// The helper for the box client.
		/// </summary>
		private readonly IBoxClientHelper _boxClientHelper;

		/// <summary>
		/// Initializes a new instance of <see cref="RtpDiscoveryFactory"/>
		/// </summary>
		/// <param name="objectsRetriever"></param>
		/// <param name="objectDiscoveredHandler"></param>
		/// <param name="commonLogAggregator"></param>
		/// <param name="directoryDiscoveryHelper"></param>
		/// <param name="boxClientHelper"></param>
		public RtpDiscoveryFactory(
			IObjectsRetriever objectsRetriever,
			IObjectDiscoveredHandler objectDiscoveredHandler,
			ICommonLogAggregator commonLogAggregator,
			IDirectoryDiscoveryHelper directoryDiscoveryHelper,
			IBoxClientHelper boxClientHelper)
		{
			// Only the polling strategy uses these dependencies. They are still checked on
			// construction, so a missing registration fails here even when only event-based
			// handling is requested.
			_objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
			_objectDiscoveredHandler =
				objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
			_commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
			_directoryDiscoveryHelper = directoryDiscoveryHelper ??
										throw new ArgumentNullException(nameof(directoryDiscoveryHelper));
			_boxClientHelper = boxClientHelper ?? throw new ArgumentNullException(nameof(boxClientHelper));
		}

		/// <summary>
		/// Creates the rtp discovery instance for handling objects with the provided handling type.
		/// </summary>
		/// <param name="handlingType"></param>
		/// <returns></returns>
		public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
		{
			// Polling gets a new instance with all collaborators. Event-based takes no
			// dependencies. An unknown handling type throws instead of falling back to either
			// mode.
			return handlingType switch
				   {
					   RealTimeHandlingTypeMessage.Polling    => new PollingRtpDiscovery(
						   _objectsRetriever,
						   _objectDiscoveredHandler,
						   _commonLogAggregator,
						   _directoryDiscoveryHelper,
						   _boxClientHelper),
					   RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(),
					   _                                      => throw new ArgumentOutOfRangeException(nameof(handlingType),
																							  handlingType,
																							  null)
				   };
		}
	}
}
