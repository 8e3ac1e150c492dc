using System.Net;
using System.Net.Sockets;
using jalridex.mdss.ftp;
using Xunit;

namespace jalridex.mdss.ftp.Tests;

public class FtpServiceFactoryTests
{
    [Theory]
    [InlineData("ftp")]
    [InlineData("0")]
    [InlineData("65536")]
    public void CreateFtpService_RejectsPortThatIsNotATcpPort(string port)
    {
        Assert.Throws<ArgumentException>(() => new FtpServiceFactory().CreateFtpService("127.0.0.1", port, "user", "secret"));
    }

    [Fact]
    public async Task ValidateConnection_ReportsFalseWhenNoServerListens()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var service = new FtpServiceFactory().CreateFtpService("127.0.0.1", closedPort.ToString(), "user", "secret");

        Assert.False(await service.ValidateConnection());
    }
}
