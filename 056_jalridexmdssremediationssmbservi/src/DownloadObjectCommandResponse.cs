/*
 * Download outcome that owns the downloaded stream and closes it on disposal.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using System;
using System.IO;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal sealed class DownloadObjectCommandResponse : IAsyncDisposable
	{
		#region Properties

		/// <summary>
		/// Stream.Null by default, so disposing a failed response is harmless.
		/// </summary>
		public Stream DownloadStream { get; init; } = Stream.Null;

		public RemediationResult RemediationResult { get; init; }

		public Exception? Exception { get; init; }

		#endregion Properties

		#region Methods

		public async ValueTask DisposeAsync()
		{
			await DownloadStream.DisposeAsync();
		}

		#endregion Methods
	}

	#endregion Classes
}
