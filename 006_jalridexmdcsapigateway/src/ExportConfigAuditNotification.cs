/*
 * Carries an export-configuration audit event through MediatR. Publishing the notification reaches
 * the handler, which builds an import/export auditor for the requesting user and records which
 * optional parts were exported: SMTP settings and license.
 */
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class ExportConfigAuditNotification : AuditNotificationBase, INotification
    {
        internal bool ExportSmtp { get; init; }
        internal bool ExportLicense { get; init; }
    }

    #region Handler

    internal sealed class ExportConfigAuditNotificationHandler : INotificationHandler<ExportConfigAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public ExportConfigAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new System.ArgumentNullException(nameof(auditorFactory));
        }

        public async Task Handle(ExportConfigAuditNotification notification, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new auditor is created for each notification and bound to the RequestUserId
            // inherited from the base notification, so each logged export is attributed to the
            // user who asked for it.
            var auditor = await _auditorFactory.CreateImportExportAuditor(notification.RequestUserId).ConfigureAwait(false);
            await auditor.LogExportConfig(notification.ExportSmtp, notification.ExportLicense, cancellationToken).ConfigureAwait(false);
        }
    }
    #endregion
}
