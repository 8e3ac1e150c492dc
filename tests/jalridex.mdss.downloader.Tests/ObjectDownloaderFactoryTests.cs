using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.ftp;
using jalridex.mdss.grpc.client;
using Xunit;

namespace jalridex.mdss.downloader.Tests;

public class ObjectDownloaderFactoryTests
{
    private static readonly ObjectDownloaderFactory Factory =
        new(null!, new GrpcDownloaderFactory(), null!, new FtpServiceFactory(), null!, new FileApi());

    private static DownloadObjectInformation Info(DownloadProtocol protocol, string? configuration = null) => new()
    {
        Protocol = protocol,
        Length = 1,
        DownloadObjectConfiguration = configuration is null ? null : JsonDocument.Parse(configuration).RootElement
    };

    [Theory]
    [InlineData(DownloadProtocol.Rest, null, "ObjectDownloaderRest")]
    [InlineData(DownloadProtocol.CloudAzure, null, "ObjectDownloaderRest")]
    [InlineData(DownloadProtocol.Cloudflare, null, "ObjectDownloaderRest")]
    [InlineData(DownloadProtocol.Token, null, "ObjectDownloaderRestNetworkCredentials")]
    [InlineData(DownloadProtocol.Grpc, """{"Protocol":9}""", "ObjectDownloaderGrpc")]
    [InlineData(DownloadProtocol.Sdk, """{"Protocol":3,"VendorType":0}""", "AwsObjectDownloader")]
    [InlineData(DownloadProtocol.Sdk, """{"Protocol":12,"VendorType":0}""", "FtpObjectDownloader")]
    [InlineData(DownloadProtocol.Sdk, """{"Protocol":13,"VendorType":14}""", "OracleSdkObjectDownloader")]
    public void Each_protocol_goes_to_its_downloader(DownloadProtocol protocol, string? configuration, string downloader) =>
        Assert.Equal(downloader, Factory.CreateObjectDownloader(Info(protocol, configuration)).GetType().Name);

    [Theory]
    [InlineData(DownloadProtocol.DockerImage, null)]
    [InlineData(DownloadProtocol.Grpc, """{"Protocol":3}""")]
    [InlineData(DownloadProtocol.Sdk, """{"Protocol":0,"VendorType":0}""")]
    public void Protocols_without_a_downloader_are_refused(DownloadProtocol protocol, string? configuration) =>
        Assert.Throws<ArgumentOutOfRangeException>(() => Factory.CreateObjectDownloader(Info(protocol, configuration)));

    [Fact]
    public void Grpc_without_an_inner_protocol_is_refused() =>
        Assert.Throws<ArgumentNullException>(() => Factory.CreateObjectDownloader(Info(DownloadProtocol.Grpc, """{"Vendor":1}""")));
}
