// Shared by the SDK stand-ins that hand out download links (stubs/Box.V2, stubs/Aliyun.OSS; each compiles this file in):
// an HTTP server on loopback, on a free port, inside the process that uses the stand-in, answering each request with
// the stand-in's handler.
using System.Net;
using System.Net.Sockets;

namespace Stubs;

internal static class LoopbackHttpServer
{
    /// <summary>Serves every request below the returned address (http://127.0.0.1:{port}/{prefix}); each response is closed after its handler.</summary>
    internal static Uri Start(string prefix, Func<HttpListenerContext, Task> serve)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var address = new Uri($"http://127.0.0.1:{port}/{prefix}");
        var listener = new HttpListener();
        listener.Prefixes.Add(address.ToString());
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync().ConfigureAwait(false);
                _ = Task.Run(async () =>
                {
                    using var response = context.Response;
                    await serve(context).ConfigureAwait(false);
                });
            }
        });
        return address;
    }
}
