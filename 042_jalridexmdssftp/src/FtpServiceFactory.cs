/*
 * Builds FTP service objects from text connection settings. The host must be non-blank and is
 * trimmed, the port text is parsed and range-checked, and the username and password go unchanged
 * into a NetworkCredential. The factory is registered as transient and keeps no state, so every
 * resolution gets a new, interchangeable instance.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.ftp;

public sealed class FtpServiceFactory : IFtpServiceFactory
{
    private const int DefaultFtpPort = 21;

    public IFtpService CreateFtpService(string host, string port, string username, string password)
    {
        if (string.IsNullOrWhiteSpace(host))
        {
            throw new ArgumentException("FTP host is required", nameof(host));
        }

        return new FtpService(host.Trim(), ParsePort(port), new NetworkCredential(username, password));
    }

    /// <summary>
    /// Blank or null text gives 21, and " 2121 " gives 2121 after trimming. Text such as "0",
    /// "70000" or "abc" throws ArgumentException, because only 1 to IPEndPoint.MaxPort (65535) is
    /// accepted.
    /// </summary>
    internal static int ParsePort(string? port)
    {
        if (string.IsNullOrWhiteSpace(port))
        {
            return DefaultFtpPort;
        }

        return int.TryParse(port.Trim(), out var value) && value is > 0 and <= IPEndPoint.MaxPort
            ? value
            : throw new ArgumentException($"Invalid FTP port '{port}'", nameof(port));
    }
}

public static class ServiceCollectionExtensions
{
    public static void AddFtpClientDependencies(this IServiceCollection services)
    {
        services.AddTransient<IFtpServiceFactory, FtpServiceFactory>();
    }
}
