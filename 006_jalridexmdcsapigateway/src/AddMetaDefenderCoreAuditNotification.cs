/*
 * Wraps the result of adding a core in a MediatR notification and hands it to an auditor created
 * for the requesting user. When the notification is published, the handler checks for cancellation
 * and asks the factory for an auditor bound to RequestUserId. It then passes AuditData to that
 * auditor's add-logging method.
 */
using MediatR;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public sealed class  AddMetaDefenderCoreAuditNotification : 
        AuditNotificationBase, INotification
    {
        /// <summary>
        /// Set once at creation through init; the handler passes it to the auditor unchanged.
        /// </summary>
        internal AddMetaDefenderCoreCommandResponse AuditData { get; init; }
    }



    public sealed class AddMetaDefenderCoreAuditNotificationHandler : INotificationHandler<AddMetaDefenderCoreAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;


        public AddMetaDefenderCoreAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }


        public async Task Handle(AddMetaDefenderCoreAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A new auditor is requested on every notification, scoped to the user who made the
            // request.
            var auditor = await _auditorFactory.CreateMetaDefenderCoreAuditor(
                    notification.RequestUserId)
                .ConfigureAwait(false);

            await auditor.LogAddMetaDefenderCore(notification.AuditData, cancellationToken).ConfigureAwait(false);
        }
    }
}
