/*
 * Defines the audit notification for a license activation and its handler. The notification
 * carries the activation details and the license action performed. The handler gets a license
 * auditor for the requesting user and logs both values through it.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class LicenseActivationAuditNotification : AuditNotificationBase, INotification
{
    internal ActivationDto ActivationDto { get; init; }
    internal LicenseAction LicenseAction { get; init; }
}

internal sealed class LicenseActivationAuditNotificationHandler : INotificationHandler<LicenseActivationAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public LicenseActivationAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(LicenseActivationAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Auditor creation receives no cancellation token; only the logging call does.
        ILicenseAuditor licenseAuditor = await _auditorFactory.CreateLicenseAuditor(notification.RequestUserId).ConfigureAwait(false);

        await licenseAuditor.LogLicenseActivation(notification.ActivationDto, notification.LicenseAction, cancellationToken)
                            .ConfigureAwait(false);
    }
}
