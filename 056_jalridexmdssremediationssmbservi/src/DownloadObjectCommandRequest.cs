/*
 * Immutable input for a download: the storage, the object message and the download information.
 * The constructor rejects a null for any of them. The handler reads the object name and storage id
 * from the messages and uses the object message as the retry context.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;

#endregion

	#region Classes

	internal sealed class DownloadObjectCommandRequest : IRequest<DownloadObjectCommandResponse>
	{
		#region Properties

		public StorageMessage Storage { get; }

		public ObjectMessage ObjectMessage { get; }

		public DownloadObjectInformation DownloadObjectInformation { get; }

		#endregion Properties

		#region Constructors

		public DownloadObjectCommandRequest(
			StorageMessage storage,
			ObjectMessage objectMessage,
			DownloadObjectInformation downloadObjectInformation)
		{
			Storage = storage ?? throw new ArgumentNullException(nameof(storage));
			ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
			DownloadObjectInformation = downloadObjectInformation ?? throw new ArgumentNullException(nameof(downloadObjectInformation));
		}

		#endregion Constructors
	}

	#endregion Classes
}
