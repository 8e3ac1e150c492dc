/*
 * Defines the audit notification for a license deactivation and its handler. The handler obtains a
 * license auditor for the user who made the request, then logs the deactivation details through
 * it.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class LicenseDeactivationAuditNotification : AuditNotificationBase, INotification
{
    internal DeactivationDto DeactivationDto { get; init; }
}

internal sealed class LicenseDeactivationAuditNotificationHandler : INotificationHandler<LicenseDeactivationAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public LicenseDeactivationAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(LicenseDeactivationAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Cancellation is checked only before this call; the factory call itself cannot be
        // cancelled.
        ILicenseAuditor licenseAuditor = await _auditorFactory.CreateLicenseAuditor(notification.RequestUserId).ConfigureAwait(false);

        await licenseAuditor.LogLicenseDeactivation(notification.DeactivationDto, cancellationToken)
                            .ConfigureAwait(false);
    }
}
