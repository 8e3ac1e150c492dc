/*
 * Records a completed password reset in the audit log through MediatR notifications. The
 * notification carries the reset response as AuditData. Its handler asks the auditor factory for a
 * user auditor and logs that data with it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace jalridex.mdcs.api.gateway
{
    public sealed class UpdateResetPasswordAuditNotification : AuditNotificationBase, INotification
    {
        internal ResetPasswordCommandResponse AuditData { get; init; }
    }

    public sealed class UpdateResetPasswordAuditNotificationHandler : INotificationHandler<UpdateResetPasswordAuditNotification>
    {
        private readonly IAuditorFactory _auditorFactory;

        public UpdateResetPasswordAuditNotificationHandler(IAuditorFactory auditorFactory)
        {
            _auditorFactory = auditorFactory ?? throw new ArgumentNullException(nameof(auditorFactory));
        }

        public async Task Handle(UpdateResetPasswordAuditNotification notification, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The auditor is tied to RequestUserId from AuditNotificationBase, not to the user
            // inside AuditData.
            var userAuditor = await _auditorFactory.CreateUserAuditor(notification.RequestUserId).ConfigureAwait(false);
            await userAuditor.LogResetUserPassword(notification.AuditData, cancellationToken).ConfigureAwait(false);
        }
    }
}
