/*
 * Defines the audit notification for a data retention settings change and its handler. The handler
 * creates a data retention auditor for the requesting user and logs the retention update through
 * it.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class UpdateDataRetentionAuditNotification : AuditNotificationBase, INotification
{
    internal UpdateRetentionConfigDto UpdateRetentionConfigDto { get; init; }
}

internal sealed class UpdateDataRetentionAuditNotificationHandler : INotificationHandler<UpdateDataRetentionAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public UpdateDataRetentionAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(UpdateDataRetentionAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The auditor is bound to the user who made the request; this creation step is not
        // cancellable.
        IDataRetentionAuditor dataRetentionAuditor = await _auditorFactory.CreateDataRetentionAuditor(notification.RequestUserId).ConfigureAwait(false);

        await dataRetentionAuditor.LogDataRetention(notification.UpdateRetentionConfigDto, cancellationToken)
                                  .ConfigureAwait(false);
    }
}
