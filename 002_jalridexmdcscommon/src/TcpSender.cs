/*
 * Sends one CR LF terminated message by connecting this client to the stored host and port, racing
 * the connect against the cancellation token. Failures other than cancellation are rethrown as
 * InvalidOperationException naming the host and port.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.common;

public sealed class TcpSender : TcpClient, ITcpSender
{
    private readonly string _hostAddress;
    private readonly int _port;
    private const int CrLfLength = 2;

    public TcpSender(string hostAddress, int port)
    {
        _hostAddress = hostAddress;
        _port = port;
    }

    public async Task SendAsyncWithCancellation(byte[] data, int bytes, CancellationToken cancellationToken = default)
    {
        try
        {
            var completionSource = new TaskCompletionSource<bool>();

            // The registration completes the source when the token fires, which lets the WhenAny
            // below stop waiting on a pending connect.
            await using var cancellationTokenRegistration = cancellationToken.Register(static s => ((TaskCompletionSource<bool>?)s)?.TrySetResult(true), completionSource);

            var connectTask = ConnectAsync(_hostAddress, _port);
            
            // If cancellation wins, the connect task is abandoned rather than awaited.
            if (connectTask != await Task.WhenAny(connectTask, completionSource.Task))
            {
                throw new OperationCanceledException(cancellationToken);
            }
            
            // Awaited again to surface any connect exception.
            await connectTask;

            // Every message ends in CR LF. The first bytes of the data array are sent, as given by
            // the bytes parameter.
            var buffer = new byte[bytes + CrLfLength];
            // With bytes = 5 the buffer has 7 slots: data[0..4], then 13 and 10.
            Buffer.BlockCopy(data, 0, buffer, 0, bytes);
            buffer[buffer.Length - 2] = (byte)'\r';
            buffer[buffer.Length - 1] = (byte)'\n';

            await using var stream = GetStream();
            await stream.WriteAsync(buffer, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new InvalidOperationException($"Failed to deliver packet to {_hostAddress}:{_port}", e);
        }
    }
}
