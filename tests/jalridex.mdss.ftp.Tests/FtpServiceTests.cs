using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using jalridex.mdss.ftp;
using Xunit;

namespace jalridex.mdss.ftp.Tests;

/// <summary>
/// Runs Debian's vsftpd (package vsftpd) on a free loopback port with an anonymous, writable
/// folder under a temp directory.
/// </summary>
public sealed class VsftpdServer : IDisposable
{
    private readonly DirectoryInfo _directory = Directory.CreateTempSubdirectory("ftp-tests-");
    private readonly Process _process;

    public VsftpdServer()
    {
        var root = Directory.CreateDirectory(Path.Combine(_directory.FullName, "root"));
        Folder = Directory.CreateDirectory(Path.Combine(root.FullName, "pub")).FullName;
        var empty = Directory.CreateDirectory(Path.Combine(_directory.FullName, "empty"));
        File.SetUnixFileMode(root.FullName, UnixFileMode.UserRead | UnixFileMode.UserExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        File.SetUnixFileMode(Folder, (UnixFileMode)0b111_111_111);

        Port = FreePort();
        var config = Path.Combine(_directory.FullName, "vsftpd.conf");
        File.WriteAllLines(config, [
            "listen=YES", "listen_address=127.0.0.1", $"listen_port={Port}", "background=NO", "seccomp_sandbox=NO",
            "anonymous_enable=YES", "no_anon_password=YES", "ftp_username=ftp", $"anon_root={root.FullName}",
            "local_enable=NO", "write_enable=YES", "anon_upload_enable=YES", "anon_other_write_enable=YES",
            $"secure_chroot_dir={empty.FullName}"
        ]);
        _process = Process.Start(new ProcessStartInfo("vsftpd", config) { RedirectStandardOutput = true, RedirectStandardError = true })!;

        for (var attempt = 0; attempt < 50; attempt++)
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException("vsftpd did not start: " + _process.StandardError.ReadToEnd());
    }

    public int Port { get; }
    public string Folder { get; }

    public IFtpService Connect() => new FtpServiceFactory().CreateFtpService("127.0.0.1", Port.ToString(), "anonymous", "");

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
        _directory.Delete(true);
    }
}

public class FtpServiceTests(VsftpdServer server) : IClassFixture<VsftpdServer>
{
    [Fact]
    public async Task DownloadGivesTheWholeObjectAsASeekableStream()
    {
        await File.WriteAllTextAsync(Path.Combine(server.Folder, "report.txt"), "quarterly numbers");

        await using var content = await server.Connect().Download("/pub/report.txt");

        Assert.Equal(17, content.Length);
        Assert.Equal("quarterly numbers", await new StreamReader(content).ReadToEndAsync());
    }

    [Fact]
    public async Task FolderCheckFailsForAMissingFolder()
    {
        var service = server.Connect();

        Assert.True(await service.ValidateConnectionWithFolder("/pub"));
        Assert.False(await service.ValidateConnectionWithFolder("/missing"));
    }
}
