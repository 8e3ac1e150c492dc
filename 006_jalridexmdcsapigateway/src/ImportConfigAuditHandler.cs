/*
 * Carries the result of a settings import as an audit notification and records it. The handler
 * gets an import/export auditor bound to the requesting user, then logs the import response
 * together with its SMTP and license flags.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class ImportConfigAuditNotification : AuditNotificationBase, INotification
{
    internal ImportSettingsCommandResponse ImportSettingsCommandResponse { get; init; }
}

internal sealed class ImportConfigAuditNotificationHandler : INotificationHandler<ImportConfigAuditNotification>
{
    private readonly IAuditorFactory _auditorFactory;

    public ImportConfigAuditNotificationHandler(IAuditorFactory auditorFactory)
    {
        _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
    }

    public async Task Handle(ImportConfigAuditNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Auditor creation is not cancellable; only the logging call below receives the token.
        IImportExportAuditor importExportAuditor = await _auditorFactory.CreateImportExportAuditor(notification.RequestUserId).ConfigureAwait(false);

        // The two flags are read from the same response object and passed alongside it as separate
        // arguments.
        await importExportAuditor.LogImportConfig(notification.ImportSettingsCommandResponse,
                                                  notification.ImportSettingsCommandResponse.AreSmtpSettingsImported,
                                                  notification.ImportSettingsCommandResponse.IsLicenseImported,
                                                  cancellationToken)
                                 .ConfigureAwait(false);
    }
}
