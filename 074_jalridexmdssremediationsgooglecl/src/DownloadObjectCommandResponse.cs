/*
 * Holds a download's stream, remediation result and optional exception. DisposeAsync disposes the
 * stream, which is Stream.Null when none was set.
 */
namespace jalridex.mdss.remediations.googlecloud.service
{
    internal sealed class DownloadObjectCommandResponse: IAsyncDisposable
    {
        public Stream DownloadStream { get; init; } = Stream.Null;

        public RemediationResult RemediationResult { get; init; }

        public Exception? Exception { get; init; }

        public async ValueTask DisposeAsync() {
            await DownloadStream.DisposeAsync();
        }
    }
}
