/*
 * Sends UDP datagrams to one host and port fixed at construction, using the socket UdpClient owns.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.common;

/// <summary>
/// The UDP counterpart of TcpSender: sends one datagram to a fixed host and port.
/// </summary>
public sealed class UdpSender : UdpClient
{
    private readonly string _hostAddress;
    private readonly int _port;

    public UdpSender(string hostAddress, int port)
    {
        _hostAddress = hostAddress;
        _port = port;
    }

    public async Task SendAsyncWithCancellation(byte[] data, int bytes, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only the first "bytes" entries of data go out; a count above data.Length throws from
            // AsMemory before anything is sent.
            await SendAsync(data.AsMemory(0, bytes), _hostAddress, _port, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new InvalidOperationException($"Failed to deliver packet to {_hostAddress}:{_port}", e);
        }
    }
}
