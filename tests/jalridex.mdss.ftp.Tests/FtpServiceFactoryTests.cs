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
        var service = new FtpServiceFactory().CreateFtpService("127.0.0.1", VsftpdServer.FreePort().ToString(), "user", "secret");

        Assert.False(await service.ValidateConnection());
    }
}
