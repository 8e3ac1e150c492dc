using System.Collections.Concurrent;
using Grpc.Net.Client;

namespace jalridex.mdss.grpc.client;

public interface IGrpcChannelPool
{
    GrpcChannel GetChannel(string address);
}

/// <summary>
/// One channel per address for the life of the pool; a channel multiplexes many calls, so
/// downloads share it instead of opening a connection each.
/// </summary>
public sealed class GrpcChannelPool : IGrpcChannelPool, IDisposable
{
    private readonly ConcurrentDictionary<string, Lazy<GrpcChannel>> _channels = new(StringComparer.OrdinalIgnoreCase);

    public GrpcChannel GetChannel(string address) =>
        _channels.GetOrAdd(address, key => new Lazy<GrpcChannel>(() => GrpcDownloaderFactory.CreateChannel(key))).Value;

    public void Dispose()
    {
        foreach (var channel in _channels.Values.Where(c => c.IsValueCreated))
        {
            channel.Value.Dispose();
        }

        _channels.Clear();
    }
}
