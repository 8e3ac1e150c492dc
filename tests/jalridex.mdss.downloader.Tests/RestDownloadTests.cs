using System.Net;
using System.Net.Sockets;
using System.Text;
using jalridex.mdcs.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdss.downloader.Tests;

public sealed class RestDownloadTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _prefix;
    private readonly ObjectDownloaderFactory _factory;

    public RestDownloadTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _listener.Prefixes.Add(_prefix);
        _listener.Start();
        _ = Task.Run(Serve);

        var services = new ServiceCollection();
        services.AddMdssHttpClient();
        var httpClientFactory = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        _factory = new ObjectDownloaderFactory(httpClientFactory, new GrpcDownloaderFactory(), null!, new FtpServiceFactory(), null!, new FileApi());
    }

    // Answers /files/<name> with "<name>|<X-Tenant header>|<Authorization header>", anything else with 404.
    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); } catch { return; }
            var path = context.Request.Url!.AbsolutePath;
            if (!path.StartsWith("/files/"))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                continue;
            }
            var body = Encoding.UTF8.GetBytes($"{path[7..]}|{context.Request.Headers["X-Tenant"]}|{context.Request.Headers["Authorization"]}");
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    private static async Task<string> ReadAll(ContentData content)
    {
        await using (content)
        {
            return await content.ToHttpContent().ReadAsStringAsync();
        }
    }

    [Fact]
    public async Task Rest_download_streams_the_body_with_the_given_headers()
    {
        var info = new RestDownloadObjectInformation(new Uri(_prefix + "files/report.pdf"), 14);
        info.Headers["X-Tenant"] = "t1";

        var content = await _factory.CreateObjectDownloader(info).DownloadObject(info);

        Assert.Equal(ObjectContentDataStatus.Valid, content.ObjectContentDataStatus);
        Assert.Equal(14, content.Length);
        Assert.Equal("report.pdf|t1|", await ReadAll(content));
    }

    [Fact]
    public async Task Rest_download_of_a_missing_object_throws_DownloadObjectException()
    {
        var info = new RestDownloadObjectInformation(new Uri(_prefix + "missing"));

        await Assert.ThrowsAsync<DownloadObjectException>(() => _factory.CreateObjectDownloader(info).DownloadObject(info));
    }

    [Fact]
    public async Task Token_download_sends_basic_authentication_from_the_headers()
    {
        var info = new RestNetworkCredentialsDownloadObjectInformation
        {
            Protocol = DownloadProtocol.Token,
            Length = 25,
            DownloadEndpoint = new Uri(_prefix + "files/a.txt"),
            Headers = new Dictionary<string, string> { ["Username"] = "user", ["Password"] = "pass" }
        };

        var content = await _factory.CreateObjectDownloader(info).DownloadObject(info);

        Assert.Equal("a.txt||Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")), await ReadAll(content));
    }

    public void Dispose() => _listener.Close();
}
