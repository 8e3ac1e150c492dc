/*
 * Turns a delete-key audit notification into one API key log entry. It builds an auditor for the
 * requesting user id, maps the delete result onto a log result, and logs the Delete action with
 * the key held in the response. The acting user comes from the notification, while the key and the
 * outcome come from the command response.
 */
using MediatR;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public class DeleteApiKeyAuditNotificationHandler : INotificationHandler<DeleteApiKeyAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public DeleteApiKeyAuditNotificationHandler(
            IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        #region Implementation of INotificationHandler<in DeleteApiKeyAuditNotification>

        public async Task Handle(DeleteApiKeyAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The auditor is awaited before the result is mapped, so a factory failure ends the
            // handler before logging.
            var auditor = await _auditorFactory.CreateApiKeyAuditor(notification.RequestUserId).ConfigureAwait(false);

            // A failed delete is logged as FailedAction; an unmapped result throws.
            var logResult = notification.AuditData.Result switch
            {
                DeleteApiKeyCommandResponse.ResultType.Success => ApiKeyLogResult.Success,
                DeleteApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => ApiKeyLogResult.FailedApiKeyNotFound,
                DeleteApiKeyCommandResponse.ResultType.FailedToDeleteApiKey => ApiKeyLogResult.FailedAction,
                _ => throw new ArgumentOutOfRangeException(nameof(notification.AuditData.Result))
            };

            // The log entry always records the Delete action with the mapped result, and the
            // cancellation token is passed on to the auditor.
            await auditor.LogActionApiKey(notification.AuditData.ApiKey!, ApiKeyLogAction.Delete, logResult, cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
