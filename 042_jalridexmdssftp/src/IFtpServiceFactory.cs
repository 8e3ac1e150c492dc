/*
 * Builds an IFtpService from host, port and credentials; the port arrives as text.
 */
namespace jalridex.mdss.ftp;

public interface IFtpServiceFactory
{
    IFtpService CreateFtpService(string host, string port, string username, string password);
}
