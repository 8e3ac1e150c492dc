/*
 * Encrypts an object stream into an existing temporary file and returns the open file stream in
 * the response. A succeeded flag decides in the finally block whether the file stream is handed
 * over or closed. A successful response keeps the stream open, and every other path closes it. An
 * IOException becomes an Error response that wraps a SanitizationException, and other exceptions
 * propagate after the same cleanup.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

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
        Action cleanup = null;
        Stream encryptedObjectStream = null;
        // The flag is set only after the response has been built. Any exception before that point,
        // including cancellation, leaves it false.
        bool succeeded = false;
        try
        {
            encryptedObjectStream = _fileApi.CreateFileStream(request.TempObjectPath, FileMode.Open, FileAccess.ReadWrite);
            var cryptoStream = managedAes.EncryptStream(request.ObjectStream, out cleanup);
            await using (cryptoStream)
            {
                await cryptoStream.CopyToAsync(encryptedObjectStream, cancellationToken).ConfigureAwait(false);
                var response = new EncryptObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                    EncryptedObjectStream = encryptedObjectStream,
                    EncryptedObjectStreamLength = encryptedObjectStream.Length
                };
                succeeded = true;
                return response;
            }
        }
        catch (IOException e)
        {
            // The message embeds the object's rendered log text and keeps the IOException as the
            // inner exception.
            return new EncryptObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = new SanitizationException($"Failed to encrypt object {request.ObjectMessage.GetLogInfo().GetRenderedMessage()}", e)
            };
        }
        finally
        {
            if (!succeeded)
            {
                encryptedObjectStream?.Dispose();
            }
            // The AES cleanup callback runs on both success and failure, after the decision about
            // the file stream has been made.
            cleanup?.Invoke();
        }
    }
}
