/*
 * Encrypt outcome that owns the open temp file stream on success and closes it when disposed.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using System;
using System.IO;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal sealed class EncryptObjectCommandResponse : IAsyncDisposable
	{
		#region Properties

		public long EncryptedObjectStreamLength { get; init; }

		/// <summary>
		/// Stream.Null by default, so disposing a failed response does nothing harmful.
		/// </summary>
		public Stream EncryptedObjectStream { get; init; } = Stream.Null;

		public RemediationResult RemediationResult { get; init; }

		public Exception? Exception { get; init; }

		#endregion Properties

		#region Methods

		public async ValueTask DisposeAsync()
		{
			await EncryptedObjectStream.DisposeAsync().ConfigureAwait(false);
		}

		#endregion Methods
	}

	#endregion Classes
}
