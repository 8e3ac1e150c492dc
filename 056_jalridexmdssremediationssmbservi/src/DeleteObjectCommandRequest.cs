/*
 * Immutable input for deleting an object, identified by its current storage and original object
 * message, which the constructor requires to be non-null.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using System;

#endregion

	#region Classes

	internal sealed class DeleteObjectCommandRequest : IRequest<DeleteObjectCommandResponse>
	{
		#region Properties

		public StorageMessage CurrentStorage { get; }

		public ObjectMessage OriginalObjectMessage { get; }

		/// <summary>
		/// Init-only and not null-checked; it is passed unchanged to the delete call.
		/// </summary>
		public AccountMessage Account { get; init; }

		#endregion Properties

		#region Constructors

		public DeleteObjectCommandRequest(StorageMessage currentStorage, ObjectMessage originalObjectMessage)
		{
			CurrentStorage = currentStorage ?? throw new ArgumentNullException(nameof(currentStorage));
			OriginalObjectMessage = originalObjectMessage ?? throw new ArgumentNullException(nameof(originalObjectMessage));
		}

		#endregion Constructors
	}

	#endregion Classes
}
