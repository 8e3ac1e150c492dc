/*
 * Turns an update-key audit notification into one API key log entry. It builds an auditor for the
 * requesting user id, maps the update result onto a log result, and logs the Update action with
 * the key held in the response. The acting user comes from the notification, while the key and the
 * outcome come from the command response.
 */
using MediatR;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public class UpdateApiKeyAuditNotificationHandler : INotificationHandler<UpdateApiKeyAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public UpdateApiKeyAuditNotificationHandler(
            IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        #region Implementation of INotificationHandler<in UpdateApiKeyAuditNotification>

        public async Task Handle(UpdateApiKeyAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var auditor = await _auditorFactory.CreateApiKeyAuditor(notification.RequestUserId).ConfigureAwait(false);

            // Four command results are mapped. A failed update becomes FailedAction, and any other
            // value throws, so nothing is logged for it.
            var logResult = notification.AuditData.Result switch
            {
                UpdateApiKeyCommandResponse.ResultType.Success => ApiKeyLogResult.Success,
                UpdateApiKeyCommandResponse.ResultType.FailedApiKeyNotFound => ApiKeyLogResult.FailedApiKeyNotFound,
                UpdateApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => ApiKeyLogResult.FailedApiKeyAlreadyExists,
                UpdateApiKeyCommandResponse.ResultType.FailedToUpdateApiKey => ApiKeyLogResult.FailedAction,
                _ => throw new ArgumentOutOfRangeException(nameof(notification.AuditData.Result))
            };

            // The log entry always records the Update action with the mapped result, and the
            // cancellation token is passed through to the auditor.
            await auditor.LogActionApiKey(notification.AuditData.ApiKey!, ApiKeyLogAction.Update, logResult, cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
