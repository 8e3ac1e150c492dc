/*
 * Decryption result that owns the decrypted file stream; disposing it disposes that stream, and
 * the Stream.Null default keeps DisposeAsync valid when no stream was set.
 */
namespace jalridex.mdss.remediations.box.service
{
    internal sealed class DecryptObjectCommandResponse: IAsyncDisposable
    {
        public Stream DecryptedObjectStream { get; init; } = Stream.Null;
        public long DecryptedObjectStreamLength { get; init; } = 0;

        public RemediationResult RemediationResult { get; init; }

        public Exception? Exception { get; init; }
        public async ValueTask DisposeAsync()
        {
            await DecryptedObjectStream.DisposeAsync().ConfigureAwait(false);
        }
    }
}
