/*
 * Result of a decrypt. On success it owns the open temp file stream, and disposing the response
 * closes that stream.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using System;
using System.IO;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal sealed class DecryptObjectCommandResponse : IAsyncDisposable
	{
		#region Properties

		public long DecryptedObjectStreamLength { get; init; }

		/// <summary>
		/// Defaults to Stream.Null, so disposing a failed response, which never sets this, does
		/// nothing harmful.
		/// </summary>
		public Stream DecryptedObjectStream { get; init; } = Stream.Null;

		public RemediationResult RemediationResult { get; init; }

		public Exception? Exception { get; init; }

		#endregion Properties

		#region Methods

		public async ValueTask DisposeAsync()
		{
			await DecryptedObjectStream.DisposeAsync().ConfigureAwait(false);
		}

		#endregion Methods
	}

	#endregion Classes
}
