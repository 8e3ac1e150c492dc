/*
 * Hosts an in-process gRPC downloader on a free loopback port and checks that an object streamed
 * through the client factory arrives as an HTTP body via GrpcStreamHttpContent. InitializeAsync
 * runs before each test: it starts Kestrel with HTTP/2 only, as gRPC needs, maps the
 * ChunkingDownloader below and puts the bound address in GRPC_CUSTOM_DOWNLOADER_URL for the Custom
 * client type to pick up. The downloader echoes the share and object path it received in five-byte
 * chunks, so a single assertion on the joined body checks both the request fields and the chunk
 * order.
 */
using System.Net;
using System.Text;
using Google.Protobuf;
using Grpc.Core;
using jalridex.mdss.grpc.client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdss.grpc.client.Tests;

public sealed class GrpcDownloaderTests : IAsyncLifetime
{
    private WebApplication _server = null!;

    /// <summary>
    /// These values come back inside the echoed body, so the first test's expected string is built
    /// from them.
    /// </summary>
    private static readonly GrpcCredentialsMessage Credentials = new() { Host = "fileserver", Port = "445", User = "scanner", Secret = "pw" };
    private static readonly GrpcSourceMessage Source = new() { SharePath = "/exports/docs" };

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets the OS choose a free port; after StartAsync, Urls.First() reads back the
        // real address.
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0, l => l.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        _server = builder.Build();
        _server.MapGrpcService<ChunkingDownloader>();
        await _server.StartAsync();
        Environment.SetEnvironmentVariable("GRPC_CUSTOM_DOWNLOADER_URL", _server.Urls.First());
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    [Fact]
    public async Task DownloadedChunksReachTheHttpBodyInOrder()
    {
        using var pool = new GrpcChannelPool();
        await using var client = new GrpcDownloaderFactory(pool).CreateDownloadClient(Credentials, Source, GrpcClientType.Custom);

        var body = new GrpcStreamHttpContent(client.DownloadObjectAsGrpcStream("reports/q1.pdf", 0), 0);

        // SharePath comes back as share.Path, so the client copies it into the request. The
        // 51-byte body arrives as ten five-byte chunks and one of a single byte, and any
        // reordering would scramble the string.
        Assert.Equal("fileserver:445|scanner|/exports/docs|reports/q1.pdf", Encoding.UTF8.GetString(await body.ReadAsByteArrayAsync()));
    }

    [Fact]
    public async Task FailedChunkStopsTheHttpBodyWithTheServerError()
    {
        await using var client = new GrpcDownloaderFactory().CreateDownloadClient(Credentials, Source, GrpcClientType.Custom);

        var body = new GrpcStreamHttpContent(client.DownloadObjectAsGrpcStream("missing", 0), 0);

        // The server's message may arrive wrapped, so it is searched in the inner exception when
        // there is one.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => body.ReadAsByteArrayAsync());
        Assert.Contains("object not found", (error.InnerException ?? error).Message);
    }

    [Fact]
    public void ClientTypeWithoutDownloaderAddressIsRefused()
    {
        // With the variable removed, the Nfs type has no address, and the factory must throw while
        // creating the client.
        Environment.SetEnvironmentVariable("GRPC_NFS_DOWNLOADER_URL", null);

        Assert.Throws<InvalidOperationException>(() => new GrpcDownloaderFactory().CreateDownloadClient(Credentials, Source, GrpcClientType.Nfs));
    }

    private sealed class ChunkingDownloader : Downloader.DownloaderBase
    {
        public override async Task DownloadObject(DownloadRequest request, IServerStreamWriter<DownloadResponse> responseStream, ServerCallContext context)
        {
            // The failure is an ordinary message with IsSuccessful false rather than a gRPC
            // status, so the client has to turn it into an error itself.
            if (request.ObjectPath == "missing")
            {
                await responseStream.WriteAsync(new DownloadResponse { IsSuccessful = false, ErrorMessage = "object not found" });
                return;
            }

            var share = request.Share;
            var content = Encoding.UTF8.GetBytes($"{share.Host}:{share.Port}|{share.User}|{share.Path}|{request.ObjectPath}");
            // Chunk(5) yields five-byte arrays, with a shorter last one when the length is not a
            // multiple of five.
            foreach (var chunk in content.Chunk(5))
            {
                await responseStream.WriteAsync(new DownloadResponse { IsSuccessful = true, ByteBuffer = ByteString.CopyFrom(chunk) });
            }
        }
    }
}
