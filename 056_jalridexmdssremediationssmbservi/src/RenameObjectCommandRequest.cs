/*
 * Immutable input for a rename: the storage, the object message and the new name. The constructor
 * rejects a null for any of them.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using System;

#endregion

	#region Classes

	internal sealed class RenameObjectCommandRequest : IRequest<RenameObjectCommandResponse>
	{
		#region Properties

		public StorageMessage Storage { get; }

		public ObjectMessage ObjectMessage { get; }

		public string NewObjectName { get; }

		/// <summary>
		/// Init-only and not null-checked; passed unchanged to the rename call.
		/// </summary>
		public AccountMessage Account { get; init; }

		#endregion Properties

		#region Constructors

		public RenameObjectCommandRequest(StorageMessage storage,
			ObjectMessage objectMessage,
			string newObjectName)
		{
			Storage = storage ?? throw new ArgumentNullException(nameof(storage));
			ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
			NewObjectName = newObjectName ?? throw new ArgumentNullException(nameof(newObjectName));
		}

		#endregion Constructors
	}

	#endregion Classes
}
