/*
 * Turns an add-key audit notification into one API key log entry. It builds an auditor for the
 * notification's requesting user id, maps the response's result onto a log result, and logs the
 * Add action with the key held in the response. The acting user comes from the notification, while
 * the key and the outcome come from the command response.
 */
using MediatR;
using jalridex.mdcs.models;

#nullable enable

namespace jalridex.mdcs.api.gateway
{
    public class AddApiKeyAuditNotificationHandler : INotificationHandler<AddApiKeyAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public AddApiKeyAuditNotificationHandler(
            IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        #region Implementation of INotificationHandler<in AddApiKeyAuditNotification>

        public async Task Handle(AddApiKeyAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The auditor is created before the result is mapped, so a factory failure stops the
            // handler before anything is logged.
            var auditor = await _auditorFactory.CreateApiKeyAuditor(notification.RequestUserId).ConfigureAwait(false);

            // An add failure is logged as FailedAction; an unmapped result throws instead
            // of being logged.
            var logResult = notification.AuditData.Result switch
            {
                AddApiKeyCommandResponse.ResultType.Success => ApiKeyLogResult.Success,
                AddApiKeyCommandResponse.ResultType.FailedUserNotFound => ApiKeyLogResult.FailedUserNotFound,
                AddApiKeyCommandResponse.ResultType.FailedApiKeyAlreadyExists => ApiKeyLogResult.FailedApiKeyAlreadyExists,
                AddApiKeyCommandResponse.ResultType.FailedToAddApiKey => ApiKeyLogResult.FailedAction,
                _ => throw new ArgumentOutOfRangeException(nameof(notification.AuditData.Result))
            };

            // The log entry always records the Add action. Only the result varies, and the
            // cancellation token is passed through to the auditor.
            await auditor.LogActionApiKey(notification.AuditData.ApiKey!, ApiKeyLogAction.Add, logResult, cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
