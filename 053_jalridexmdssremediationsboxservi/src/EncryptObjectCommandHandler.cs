/*
 * Encrypts an object stream into an existing temp file and returns the open file stream with its
 * length. A newly created AES helper wraps the input in an encrypting stream, which is copied into
 * the file and then disposed. The copied and handedOff flags decide ownership: the file stream is
 * disposed here unless the copy finished, in which case the response owns it. IO failures become a
 * Failed response with a SanitizationException naming the object, and other exceptions propagate.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    internal class EncryptObjectCommandHandler : IRequestHandler<EncryptObjectCommandRequest, EncryptObjectCommandResponse>
    {
        private readonly IManagedAesFactory _managedAesFactory;
        private readonly IFileApi _fileApi;

        public EncryptObjectCommandHandler(IManagedAesFactory managedAesFactory, IFileApi fileApi)
        {
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
        }

        public async Task<EncryptObjectCommandResponse> Handle(EncryptObjectCommandRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            IManagedAes managedAes = _managedAesFactory.CreateManagedAes();
            Action? cleanup = null;
            Stream? encryptedObjectStream = null;
            bool copied = false;
            bool handedOff = false;

            try
            {
                // FileMode.Open needs the temp file to exist already; a failed open throws an
                // IOException that the catch below handles.
                encryptedObjectStream = _fileApi.CreateFileStream(request.TempObjectPath, FileMode.Open, FileAccess.ReadWrite);
                
                var cryptoStream = managedAes.EncryptStream(request.ObjectStream, out cleanup);

                try
                {
                    await cryptoStream.CopyToAsync(encryptedObjectStream, cancellationToken).ConfigureAwait(false);
                    copied = true;

                    return new EncryptObjectCommandResponse
                    {
                        RemediationResult = RemediationResult.Success,
                        EncryptedObjectStream = encryptedObjectStream,
                        EncryptedObjectStreamLength = encryptedObjectStream.Length,
                    };
                }
                finally
                {
                    if (cryptoStream != null)
                    {
                        await cryptoStream.DisposeAsync();
                    }
                    // If CopyToAsync throws, copied stays false, so handedOff stays false and the
                    // outer finally disposes the file stream.
                    handedOff = copied;
                }
            }
            catch (IOException ex)
            {
                return new EncryptObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new SanitizationException($"Failed to encrypt object {request.ObjectMessage.GetLogInfo().GetRenderedMessage()}", ex)
                };
            }
            finally
            {
                // cleanup is assigned by EncryptStream and runs on every exit once that call has
                // returned.
                cleanup?.Invoke();
                if (!handedOff)
                {
                    encryptedObjectStream?.Dispose();
                }
            }
        }
    }
}
