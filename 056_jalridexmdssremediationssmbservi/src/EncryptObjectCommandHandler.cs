/*
 * Encrypts an incoming object stream into an existing temporary file and returns that open file
 * stream with its length. It mirrors the decrypt handler. There is a fresh AES helper per call,
 * and the cleanup action returned by EncryptStream runs in the finally block. The file stream is
 * closed unless the success path has handed it to the response. Only an IOException becomes a
 * Failed result, wrapped in a SanitizationException carrying the object's rendered log text.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal class EncryptObjectCommandHandler : IRequestHandler<EncryptObjectCommandRequest, EncryptObjectCommandResponse>
	{
		#region Fields

		private readonly IManagedAesFactory _managedAesFactory;

		private readonly IFileApi _fileApi;

		#endregion Fields

		#region Constructors

		public EncryptObjectCommandHandler(IManagedAesFactory managedAesFactory, IFileApi fileApi)
		{
			_managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
			_fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
		}

		#endregion Constructors

		#region Methods

		public async Task<EncryptObjectCommandResponse> Handle(
			EncryptObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var managedAes = _managedAesFactory.CreateManagedAes();
			Action? cleanup = null;
			// Tracks ownership of the file stream until it is returned in the response.
			IDisposable? openedStream = null;

			try
			{
				var encryptedObjectStream = _fileApi.CreateFileStream(
					request.TempObjectPath,
					FileMode.Open,
					FileAccess.ReadWrite);
				// Set right after opening, so a throw from EncryptStream or the copy still closes
				// the file.
				openedStream = encryptedObjectStream;

				await using var cryptoStream = managedAes.EncryptStream(request.ObjectStream, out cleanup);
				await cryptoStream.CopyToAsync(encryptedObjectStream, cancellationToken).ConfigureAwait(false);
				// Read after the copy, with the position left at the end of the written data;
				// readers of the returned stream must seek first.
				var encryptedObjectStreamLength = encryptedObjectStream.Length;
				// Clearing this transfers the stream to the response so the finally block leaves
				// it open.
				openedStream = null;

				return new EncryptObjectCommandResponse
				{
					RemediationResult = RemediationResult.Success,
					EncryptedObjectStream = encryptedObjectStream,
					EncryptedObjectStreamLength = encryptedObjectStreamLength
				};
			}
			catch (IOException ex)
			{
				return new EncryptObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = new SanitizationException(
						$"Failed to encrypt object {request.ObjectMessage.GetLogInfo().GetRenderedMessage()}", ex)
				};
			}
			finally
			{
				openedStream?.Dispose();
				// Runs after the crypto stream's await-using disposal at the end of the try block.
				cleanup?.Invoke();
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
