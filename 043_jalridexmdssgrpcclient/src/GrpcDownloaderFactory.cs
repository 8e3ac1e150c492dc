/*
 * Creates download clients that stream an object's chunks from the downloader gRPC service of each
 * client type. The address comes from an environment variable named after the type. With a channel
 * pool, the client borrows the pool's channel for that address; otherwise it opens and owns its
 * own channel. Each client holds at most one open server-streaming call. Disposing the client
 * disposes that call and any channel it owns, never a pooled one.
 */
using Grpc.Core;
using Grpc.Net.Client;

namespace jalridex.mdss.grpc.client;

public interface IGrpcDownloaderClient : IAsyncDisposable
{
    /// <summary>
    /// Opens the server stream of the object's chunks; nothing is read until the caller moves the
    /// reader.
    /// </summary>
    IAsyncStreamReader<DownloadResponse> DownloadObjectAsGrpcStream(string objectPath, long length, CancellationToken cancellationToken = default);
}

public interface IGrpcDownloaderFactory
{
    IGrpcDownloaderClient CreateDownloadClient(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage, GrpcClientType clientType);
}

/// <summary>
/// The downloader service of each client type is found through GRPC_{TYPE}_DOWNLOADER_URL
/// (for example GRPC_SMB_DOWNLOADER_URL=http://localhost:5051). Without a channel pool every client
/// gets its own channel, closed with the client.
/// </summary>
public sealed class GrpcDownloaderFactory : IGrpcDownloaderFactory
{
    /// <summary>
    /// One shared, stateless converter builds the Share for every client, so no converter has to be
    /// injected.
    /// </summary>
    private static readonly IStorageToShareConverter ShareConverter = new StorageToShareConverter();
    private readonly IGrpcChannelPool? _channelPool;

    public GrpcDownloaderFactory(IGrpcChannelPool? channelPool = null)
    {
        _channelPool = channelPool;
    }

    public IGrpcDownloaderClient CreateDownloadClient(GrpcCredentialsMessage credentialsMessage, GrpcSourceMessage sourceMessage, GrpcClientType clientType)
    {
        var address = GetDownloaderAddress(clientType);
        // Exactly one branch applies: ownedChannel is non-null only when there is no pool.
        // DisposeAsync disposes only that value, so a pooled channel stays open for other clients.
        var ownedChannel = _channelPool is null ? CreateChannel(address) : null;
        var channel = ownedChannel ?? _channelPool!.GetChannel(address);

        return new GrpcDownloaderClient(new Downloader.DownloaderClient(channel),
                                        ShareConverter.ConvertToShare(credentialsMessage, sourceMessage),
                                        ownedChannel);
    }

    public static string GetDownloaderAddress(GrpcClientType clientType)
    {
        // For example, GrpcClientType.Smb gives "GRPC_SMB_DOWNLOADER_URL". ToUpperInvariant keeps
        // the name the same under any culture.
        var name = $"GRPC_{clientType.ToString().ToUpperInvariant()}_DOWNLOADER_URL";
        var address = Environment.GetEnvironmentVariable(name);

        return string.IsNullOrWhiteSpace(address)
            ? throw new InvalidOperationException($"{name} is not set; the {clientType} downloader service cannot be reached")
            : address;
    }

    /// <summary>
    /// EnableMultipleHttp2Connections opens another HTTP/2 connection when one reaches its
    /// concurrent-stream limit. Keepalive pings after 60 seconds without activity, with a 30-second
    /// reply timeout, detect dead connections. The infinite idle timeout keeps pooled connections
    /// open between downloads.
    /// </summary>
    internal static GrpcChannel CreateChannel(string address) =>
        GrpcChannel.ForAddress(address, new GrpcChannelOptions
        {
            HttpHandler = new SocketsHttpHandler
            {
                EnableMultipleHttp2Connections = true,
                KeepAlivePingDelay = TimeSpan.FromSeconds(60),
                KeepAlivePingTimeout = TimeSpan.FromSeconds(30),
                PooledConnectionIdleTimeout = Timeout.InfiniteTimeSpan
            }
        });

    private sealed class GrpcDownloaderClient(Downloader.DownloaderClient client, Share share, GrpcChannel? ownedChannel)
        : IGrpcDownloaderClient
    {
        private AsyncServerStreamingCall<DownloadResponse>? _call;

        public IAsyncStreamReader<DownloadResponse> DownloadObjectAsGrpcStream(string objectPath, long length, CancellationToken cancellationToken = default)
        {
            // Disposing the earlier call ends its stream, so a reader returned by a previous
            // download on this client stops working once a new download starts. One client
            // therefore serves one download at a time.
            _call?.Dispose();
            _call = client.DownloadObject(new DownloadRequest { Share = share, ObjectPath = objectPath, Length = length },
                                          cancellationToken: cancellationToken);
            return _call.ResponseStream;
        }

        public ValueTask DisposeAsync()
        {
            _call?.Dispose();
            ownedChannel?.Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
