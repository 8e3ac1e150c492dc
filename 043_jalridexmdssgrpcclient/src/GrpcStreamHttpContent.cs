using System.Net;
using Grpc.Core;

namespace jalridex.mdss.grpc.client;

/// <summary>
/// HTTP body that copies a gRPC download stream chunk by chunk; it can be sent once, since the
/// stream is read as it goes.
/// </summary>
public sealed class GrpcStreamHttpContent(IAsyncStreamReader<DownloadResponse> content, long length) : HttpContent
{
    protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) =>
        SerializeToStreamAsync(stream, context, CancellationToken.None);

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
    {
        while (await content.MoveNext(cancellationToken))
        {
            var chunk = content.Current;
            if (!chunk.IsSuccessful)
            {
                throw new IOException($"The gRPC download failed: {chunk.ErrorMessage}");
            }

            await stream.WriteAsync(chunk.ByteBuffer.Memory, cancellationToken);
        }
    }

    protected override bool TryComputeLength(out long contentLength)
    {
        contentLength = length;
        return true;
    }
}
