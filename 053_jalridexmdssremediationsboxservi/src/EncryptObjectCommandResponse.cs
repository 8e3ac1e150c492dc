/*
 * Encryption result that owns the encrypted file stream; disposing the response disposes it, with
 * Stream.Null and length 0 as the defaults for failures.
 */
namespace jalridex.mdss.remediations.box.service
{
    internal sealed class EncryptObjectCommandResponse: IAsyncDisposable
    {
        public Stream EncryptedObjectStream { get; init; } = Stream.Null;
        public long EncryptedObjectStreamLength { get; init; } = 0;

        public RemediationResult RemediationResult { get; init; }

        public Exception? Exception { get; init; }
        public async ValueTask DisposeAsync()
        {
            await EncryptedObjectStream.DisposeAsync().ConfigureAwait(false);
        }
    }
}
