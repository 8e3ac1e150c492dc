/*
 * Decrypts an object stream into an existing temp file and returns that open file stream with its
 * length. It opens the file, wraps the input in a decrypting stream from a newly created AES
 * helper, and copies through it. Cryptographic failures are logged and mapped to ObjectMissing,
 * and IO failures are logged and mapped to EndpointError. The copied and handedOff flags decide
 * ownership: the file stream is disposed here unless the copy finished, in which case the response
 * owns it.
 */
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations.box.service
{
    internal class DecryptObjectCommandHandler : IRequestHandler<DecryptObjectCommandRequest, DecryptObjectCommandResponse>
    {
        private readonly IManagedAesFactory _managedAesFactory;
        private readonly IFileApi _fileApi;

        public DecryptObjectCommandHandler(IManagedAesFactory managedAesFactory, IFileApi fileApi)
        {
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        }

        public async Task<DecryptObjectCommandResponse> Handle(DecryptObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var objMessageLogInfo = request.ObjectMessage.GetLogInfo();

            IManagedAes managedAes = _managedAesFactory.CreateManagedAes();

            Action? cleanup = null;
            Stream? decryptedObjectStream = null;
            bool copied = false;
            bool handedOff = false;

            try
            {
                // FileMode.Open needs the file at TempObjectPath to already exist. Otherwise
                // opening throws FileNotFoundException, an IOException that is caught below as
                // EndpointError.
                decryptedObjectStream = _fileApi.CreateFileStream(request.TempObjectPath, FileMode.Open, FileAccess.ReadWrite);

                // DecryptStream assigns cleanup, and the outer finally invokes it whether
                // decryption succeeds or fails.
                Stream cryptoStream = managedAes.DecryptStream(request.ObjectStream, out cleanup);

                try
                {
                    await cryptoStream.CopyToAsync(decryptedObjectStream, cancellationToken).ConfigureAwait(false);
                    copied = true;

                    return new DecryptObjectCommandResponse
                    {
                        RemediationResult = RemediationResult.Success,
                        DecryptedObjectStream = decryptedObjectStream,
                        DecryptedObjectStreamLength = decryptedObjectStream.Length
                    };
                }
                finally
                {
                    if (cryptoStream != null)
                    {
                        await cryptoStream.DisposeAsync();
                    }
                    // handedOff is set only after the inner try ends. If the copy throws, copied
                    // is still false, so the outer finally disposes the file stream.
                    handedOff = copied;
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                Log.Error(ex, $"Failed to decrypt object {objMessageLogInfo.Template} because the encrypted object is missing", objMessageLogInfo.DataObjects);

                return new DecryptObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.ObjectMissing)
                };
            }
            catch (IOException ex)
            {
                Log.Error(ex, $"Failed to decrypt object {objMessageLogInfo.Template}.", objMessageLogInfo.DataObjects);

                return new DecryptObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.EndpointError)
                };
            }
            finally
            {
                cleanup?.Invoke();
                if (!handedOff)
                {
                    decryptedObjectStream?.Dispose();
                }
            }
        }
    }
}
