/*
 * Wraps the result of updating a core in a MediatR notification and hands it to an auditor created
 * for the requesting user. When the notification is published, the handler checks for cancellation
 * and gets an auditor for RequestUserId from the factory. It then passes AuditData to that
 * auditor's update-logging method.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public sealed class  UpdateMetaDefenderCoreAuditNotification : 
        AuditNotificationBase, INotification
    {
        /// <summary>
        /// Set once at creation through init; the handler passes it to the auditor unchanged.
        /// </summary>
        internal UpdateMetaDefenderCoreCommandResponse AuditData { get; init; }
    }



    public sealed class UpdateMetaDefenderCoreAuditNotificationHandler : INotificationHandler<UpdateMetaDefenderCoreAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;


        public UpdateMetaDefenderCoreAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }


        public async Task Handle(UpdateMetaDefenderCoreAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new auditor is requested on every notification, scoped to the user who made the
            // request.
            var auditor = await _auditorFactory.CreateMetaDefenderCoreAuditor(
                    notification.RequestUserId)
                .ConfigureAwait(false);

            await auditor.LogUpdateMetaDefenderCore(notification.AuditData, cancellationToken).ConfigureAwait(false);
        }
    }
}
