/*
 * Result of a decrypt command. Disposing it closes the decrypted file stream, which defaults to
 * Stream.Null so that error responses can be disposed without a null check.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class DecryptObjectCommandResponse : IAsyncDisposable
{
    public Stream DecryptedObjectStream { get; init; } = Stream.Null;
    public long DecryptedObjectStreamLength { get; init; }
    public RemediationResult RemediationResult { get; init; }
    public Exception Exception { get; init; }

    public async ValueTask DisposeAsync()
    {
        await DecryptedObjectStream.DisposeAsync().ConfigureAwait(false);
    }
}
