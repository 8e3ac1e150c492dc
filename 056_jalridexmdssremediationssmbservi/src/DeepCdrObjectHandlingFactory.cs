namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;

#endregion

	#region Classes

	/// <summary>
	/// Builds the handling strategy for a sanitized copy. Each call returns a new instance bound to
	/// the given data and sharing the injected services.
	/// </summary>
	internal sealed class DeepCdrObjectHandlingFactory : IDeepCdrObjectHandlingFactory
	{
		#region Fields

		private readonly IMediator _mediator;

		private readonly IObjectInformationBuilder _objectInformationBuilder;

		private readonly IFileApi _fileApi;

		private readonly IEventBusService _eventBusService;

		#endregion Fields

		#region Constructors

		public DeepCdrObjectHandlingFactory(
			IMediator mediator,
			IObjectInformationBuilder objectInformationBuilder,
			IFileApi fileApi,
			IEventBusService eventBusService)
		{
			_mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
			_objectInformationBuilder =
				objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
			_fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
			_eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
		}

		#endregion Constructors

		#region Methods

		public IDeepCdrObjectHandling Create(
			DeepCdrObjectHandlingType deepCdrHandlingType,
			DeepCdrHandlingData deepCdrObjectHandlingData)
		{
			// Keep, Encrypt and Delete each get their own strategy. Any other value, including an
			// undefined value cast to the enum, throws ArgumentOutOfRangeException instead of
			// returning null.
			return deepCdrHandlingType switch
			{
				DeepCdrObjectHandlingType.Keep => new KeepDeepCdrObjectHandling(
					_mediator,
					_eventBusService,
					deepCdrObjectHandlingData),
				DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(
					_mediator,
					deepCdrObjectHandlingData,
					_objectInformationBuilder,
					_fileApi,
					_eventBusService),
				DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(
					_mediator,
					deepCdrObjectHandlingData,
					_eventBusService),
				_ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType)),
			};
		}

		#endregion Methods
	}

	#endregion Classes
}
