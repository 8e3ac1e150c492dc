/*
 * Decrypts an incoming object stream into an existing temporary file and returns that open file
 * stream with its length. Errors come back as a failed result carrying a
 * RevertEncryptedObjectException. The factory supplies a fresh AES helper for each call.
 * DecryptStream hands back a cleanup action through its out parameter, and the finally block runs
 * it. The finally block also closes the file stream, unless ownership has already moved to the
 * response. A CryptographicException maps to MissingEncryptedFile and an IOException to a general
 * Failed result. Any other exception propagates after the finally block has run.
 */
namespace jalridex.mdss.remediations.smb.service
{
	#region Usings

using MediatR;
using jalridex.mdcs.common;
using Serilog;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

#endregion

	#region Classes

	internal class DecryptObjectCommandHandler : IRequestHandler<DecryptObjectCommandRequest, DecryptObjectCommandResponse>
	{
		#region Fields

		private readonly IManagedAesFactory _managedAesFactory;

		private readonly IFileApi _fileApi;

		#endregion Fields

		#region Constructors

		public DecryptObjectCommandHandler(IManagedAesFactory managedAesFactory, IFileApi fileApi)
		{
			_managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
			_fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
		}

		#endregion Constructors

		#region Methods

		public async Task<DecryptObjectCommandResponse> Handle(
			DecryptObjectCommandRequest request,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var objMessageLogInfo = request.ObjectMessage.GetLogInfo();
			var managedAes = _managedAesFactory.CreateManagedAes();
			Action? cleanup = null;
			// Holds the file stream only while this method still owns it, so the finally block
			// knows whether to close it.
			IDisposable? openedStream = null;

			try
			{
				var decryptedObjectStream = _fileApi.CreateFileStream(
					request.TempObjectPath,
					FileMode.Open,
					FileAccess.ReadWrite);
				// Set before decryption starts, so a throw from DecryptStream or the copy closes
				// the file instead of leaking it.
				openedStream = decryptedObjectStream;

				// Declared inside the try block, so the crypto stream is disposed when the block
				// exits, before the finally block invokes cleanup.
				await using var cryptoStream = managedAes.DecryptStream(request.ObjectStream, out cleanup);
				await cryptoStream.CopyToAsync(decryptedObjectStream, cancellationToken).ConfigureAwait(false);
				// Read after the copy. The stream position is left at the end of the written
				// bytes, so a caller reading the returned stream must seek first.
				var decryptedObjectStreamLength = decryptedObjectStream.Length;
				// Ownership passes to the response here, which stops the finally block from
				// closing the stream being returned.
				openedStream = null;

				return new DecryptObjectCommandResponse
				{
					RemediationResult = RemediationResult.Success,
					DecryptedObjectStream = decryptedObjectStream,
					DecryptedObjectStreamLength = decryptedObjectStreamLength
				};
			}
			catch (CryptographicException ex)
			{
				Log.Error(
					ex,
					"Failed to decrypt object " + objMessageLogInfo.Template + " because the encrypted object is missing",
					objMessageLogInfo.DataObjects);

				return new DecryptObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.MissingEncryptedFile)
				};
			}
			catch (IOException ex)
			{
				Log.Error(
					ex,
					"Failed to decrypt object " + objMessageLogInfo.Template + ".",
					objMessageLogInfo.DataObjects);

				return new DecryptObjectCommandResponse
				{
					RemediationResult = RemediationResult.Failed,
					Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.Failed)
				};
			}
			finally
			{
				openedStream?.Dispose();
				// Runs on success and failure alike, after the crypto stream has been disposed.
				cleanup?.Invoke();
			}
		}

		#endregion Methods
	}

	#endregion Classes
}
