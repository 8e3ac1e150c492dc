/*
 * Builds the handling strategy matching the requested DeepCdr handling type. It gives each
 * strategy only the injected services it uses: Keep gets just the handling data, Delete gets the
 * object operations service, and Encrypt gets all four services. The factory keeps no state beyond
 * these injected dependencies, so one instance can create any number of strategies.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;

#endregion

	#region Classes

	internal sealed class DeepCdrObjectHandlingFactory : IDeepCdrObjectHandlingFactory
	{
		#region Fields

		private readonly IObjectOperationsService _objectOperationsService;

		private readonly IObjectInformationBuilder _objectInformationBuilder;

		private readonly IFileApi _fileApi;

		private readonly IManagedAesFactory _managedAesFactory;

		#endregion Fields

		#region Constructors

		public DeepCdrObjectHandlingFactory(
			IObjectOperationsService objectOperationsService,
			IObjectInformationBuilder objectInformationBuilder,
			IFileApi fileApi,
			IManagedAesFactory managedAesFactory)
		{
			_objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
			_objectInformationBuilder =
				objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
			_fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
			_managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
		}

		#endregion Constructors

		#region Methods

		public IDeepCdrObjectHandling Create(
			DeepCdrObjectHandlingType deepCdrHandlingType,
			DeepCdrHandlingData deepCdrObjectHandlingData)
		{
			// Any value other than Keep, Encrypt or Delete, such as an undefined cast integer,
			// throws ArgumentOutOfRangeException naming the type argument.
			return deepCdrHandlingType switch
			{
				DeepCdrObjectHandlingType.Keep => new KeepDeepCdrObjectHandling(
					deepCdrObjectHandlingData),
				DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(
					_objectOperationsService,
					_objectInformationBuilder,
					_managedAesFactory,
					_fileApi,
					deepCdrObjectHandlingData),
				DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(
					_objectOperationsService,
					deepCdrObjectHandlingData),
				_ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType)),
			};
		}

		#endregion Methods
	}

	#endregion Classes
}
