using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Defines operations for recording audit log entries related to SSL certificate management actions.
/// </summary>
public interface ICertificateLogService
{
    /// <summary>
    /// Records an audit log entry for an SSL certificate management action.
    /// </summary>
    /// <param name="user">The user who performed the certificate management action.</param>
    /// <param name="logAction">The SSL certificate management action performed.</param>
    Task LogSslCertificate(UserDto user, CertificateLogAction logAction, CancellationToken cancellationToken = default);
}
