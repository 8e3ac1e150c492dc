/*
 * Immutable input for the encrypt handler: the object message used for error text, the temp file
 * path to write into, and the plain source stream. The constructor rejects a null for any of them.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using System;
using System.IO;

#endregion

	#region Classes

	internal sealed class EncryptObjectCommandRequest : IRequest<EncryptObjectCommandResponse>
	{
		#region Properties

		public ObjectMessage ObjectMessage { get; }

		/// <summary>
		/// Opened with FileMode.Open by the handler, so the file must already exist.
		/// </summary>
		public string TempObjectPath { get; }

		public Stream ObjectStream { get; }

		#endregion Properties

		#region Constructors

		public EncryptObjectCommandRequest(ObjectMessage objectMessage, string tempObjectPath, Stream objectStream)
		{
			ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
			TempObjectPath = tempObjectPath ?? throw new ArgumentNullException(nameof(tempObjectPath));
			ObjectStream = objectStream ?? throw new ArgumentNullException(nameof(objectStream));
		}

		#endregion Constructors
	}

	#endregion Classes
}
