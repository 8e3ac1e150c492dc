/*
 * Wraps the result of deleting a core in a MediatR notification and hands it to an auditor created
 * for the requesting user. When the notification is published, the handler checks for cancellation
 * and gets an auditor for RequestUserId from the factory. It then passes AuditData to that
 * auditor's delete-logging method.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public sealed class  DeleteMetaDefenderCoreAuditNotification : 
        AuditNotificationBase, INotification
    {
        /// <summary>
        /// Set once at creation through init; the handler passes it to the auditor unchanged.
        /// </summary>
        internal DeleteMetaDefenderCoreCommandResponse AuditData { get; init; }
    }



    public sealed class DeleteMetaDefenderCoreAuditNotificationHandler : INotificationHandler<DeleteMetaDefenderCoreAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;


        public DeleteMetaDefenderCoreAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }


        public async Task Handle(DeleteMetaDefenderCoreAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new auditor is requested on every notification, scoped to the user who made the
            // request.
            var auditor = await _auditorFactory.CreateMetaDefenderCoreAuditor(
                    notification.RequestUserId)
                .ConfigureAwait(false);

            await auditor.LogDeleteMetaDefenderCore(notification.AuditData, cancellationToken).ConfigureAwait(false);
        }
    }
}
