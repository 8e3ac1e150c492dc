/*
 * Records SSL certificate actions. The certificate type is fixed to SslCertificate and the level
 * to Info, so only the caller's action and user change from one entry to the next before the
 * inherited publish.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

public sealed class CertificateLogService
(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider
) : LogService(eventBusFactory, eventBusTenantProvider), ICertificateLogService
{
    /// <inheritdoc />
    public async Task LogSslCertificate(UserDto user, CertificateLogAction logAction, CancellationToken cancellationToken = default)
    {
        var log = CertificateLog.CreateLog(CertificateLogType.SslCertificate, logAction, user, AuditLogLevel.Info);
        await PublishAddLogEvent(log, cancellationToken);
    }
}
