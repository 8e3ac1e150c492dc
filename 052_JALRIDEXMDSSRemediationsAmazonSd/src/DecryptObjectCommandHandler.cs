/*
 * Decrypts an encrypted object stream into an existing temporary file and hands the open file
 * stream back to the caller inside the response. A CryptographicException or IOException becomes
 * an Error response carrying a RevertEncryptedObjectException, and the two carry different result
 * codes. Any other exception is rethrown after the file stream is closed. The AES helper's cleanup
 * callback runs in the finally block whenever DecryptStream has supplied one.
 */
using System.Security.Cryptography;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations.amazonsdk.service;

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
        
        TemplateLog objMessageLogInfo = request.ObjectMessage.GetLogInfo();
        // A new AES helper is created for each request. Its DecryptStream returns a cleanup action
        // through the out parameter, and the finally block invokes it.
        IManagedAes managedAes = _managedAesFactory.CreateManagedAes();
        Action cleanup = null;
        Stream decryptedObjectStream = null;
        try
        {
            // FileMode.Open means the temp file must already exist. On success, ownership of this
            // stream passes to the response; on every failure path it is disposed here.
            decryptedObjectStream = _fileApi.CreateFileStream(request.TempObjectPath, FileMode.Open, FileAccess.ReadWrite);
            Stream cryptoStream = managedAes.DecryptStream(request.ObjectStream, out cleanup);
            await using (cryptoStream)
            {
                await cryptoStream.CopyToAsync(decryptedObjectStream, cancellationToken).ConfigureAwait(false);
                // The response takes the open file stream and its DisposeAsync closes it, so the
                // caller must dispose the response.
                return new DecryptObjectCommandResponse
                {
                    RemediationResult = RemediationResult.Success,
                    DecryptedObjectStream = decryptedObjectStream,
                    DecryptedObjectStreamLength = decryptedObjectStream.Length
                };
            }
        }
        catch (CryptographicException e)
        {
            // The object's template text is spliced into the Serilog message template, and
            // DataObjects supplies its property values.
            Log.Error(e, $"Failed to decrypt object {objMessageLogInfo.Template} because the encrypted object is missing", objMessageLogInfo.DataObjects);
            decryptedObjectStream?.Dispose();
            return new DecryptObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.Failed)
            };
        }
        catch (IOException e)
        {
            Log.Error(e, $"Failed to decrypt object {objMessageLogInfo.Template}.", objMessageLogInfo.DataObjects);
            decryptedObjectStream?.Dispose();
            return new DecryptObjectCommandResponse
            {
                RemediationResult = RemediationResult.Error,
                Exception = new RevertEncryptedObjectException(RevertEncryptedObjectResult.FailedToDecrypt)
            };
        }
        catch
        {
            // This catches cancellation and any other exception, and closes the partly written
            // file stream before the exception propagates.
            decryptedObjectStream?.Dispose();
            throw;
        }
        finally
        {
            // This runs whether the copy succeeded or failed. The callback is null if
            // DecryptStream was never reached or threw.
            cleanup?.Invoke();
        }
    }
}
