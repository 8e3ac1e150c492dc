/*
 * Carries a revert result and the requesting user's id through MediatR to a handler. The handler
 * records the result in the Deep CDR audit log for that user.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    public sealed class RevertEncryptedFileNotification : AuditNotificationBase, INotification
    {
        /// <summary>
        /// Internal init, so only code in this assembly can fill it when raising the notification.
        /// </summary>
        internal RevertEncryptedFileDto RevertEncryptedFileDto { get; init; }
    }

    public class RevertEncryptedFileNotificationHandler : INotificationHandler<RevertEncryptedFileNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public RevertEncryptedFileNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        public async Task Handle(RevertEncryptedFileNotification notification, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new auditor is requested for each notification and bound to the user who asked for
            // the revert.
            var auditor = await _auditorFactory.CreateDeepCdrAuditor(notification.RequestUserId).ConfigureAwait(false);

            await auditor.LogRevertEncryptedFile(notification.RevertEncryptedFileDto, cancellationToken).ConfigureAwait(false);
        }
    }
}
