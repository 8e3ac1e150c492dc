/*
 * Owns the downloaded stream, and disposing the response disposes that stream. The Stream.Null
 * default keeps disposal valid on error responses.
 */
namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class DownloadObjectCommandResponse : IAsyncDisposable
{
    public RemediationResult RemediationResult { get; init; }
    public Exception Exception { get; init; }
    
    public async ValueTask DisposeAsync()
    {
        await DownloadStream.DisposeAsync();
    }
    public Stream DownloadStream { get; init; } = Stream.Null;
}
