/*
 * Immutable input for the decrypt handler. It carries the object message, which is used only for
 * log text, plus the temp file path that receives the output and the encrypted source stream. The
 * constructor rejects a null for any of the three.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using System;
using System.IO;

#endregion

	#region Classes

	internal sealed class DecryptObjectCommandRequest : IRequest<DecryptObjectCommandResponse>
	{
		#region Properties

		public ObjectMessage ObjectMessage { get; }

		/// <summary>
		/// The handler opens this path with FileMode.Open, so the file must already exist.
		/// </summary>
		public string TempObjectPath { get; }

		public Stream ObjectStream { get; }

		#endregion Properties

		#region Constructors

		public DecryptObjectCommandRequest(ObjectMessage objectMessage, string tempObjectPath, Stream objectStream)
		{
			ObjectMessage = objectMessage ?? throw new ArgumentNullException(nameof(objectMessage));
			TempObjectPath = tempObjectPath ?? throw new ArgumentNullException(nameof(tempObjectPath));
			ObjectStream = objectStream ?? throw new ArgumentNullException(nameof(objectStream));
		}

		#endregion Constructors
	}

	#endregion Classes
}
