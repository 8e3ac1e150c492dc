/*
 * Result of an encrypt command. Disposing it closes the encrypted file stream, and the Stream.Null
 * default lets error responses be disposed the same way.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class EncryptObjectCommandResponse : IAsyncDisposable
{
    public Stream EncryptedObjectStream { get; init; } = Stream.Null;
    public long EncryptedObjectStreamLength { get; init; }
    public RemediationResult RemediationResult { get; init; }
    public Exception Exception { get; init; }

    public async ValueTask DisposeAsync()
    {
        await EncryptedObjectStream.DisposeAsync().ConfigureAwait(false);
    }
}
