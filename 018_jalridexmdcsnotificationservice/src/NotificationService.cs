/*
 * Routes event-bus messages to email notification processing. Nothing is subscribed until
 * OnStarted runs, which registers one handler per event kind, all with the same cancellation
 * token. The report, new-user and blocked-file handlers first read the stored email notification
 * settings and return without sending unless the matching section is present and enabled. Handlers
 * that pass hand the event and a chosen EmailNotificationType to the injected notification events
 * handler. The SMTP test event is subscribed as an RPC and answers with a success or fail result.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus;
using jalridex.mdss.remediations.service;
using PostProcessedObjectStatus = jalridex.mdss.core.infrastructure.PostProcessedObjectStatus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.notification.service
{
    public sealed class NotificationService : INotificationService
    {
        /// <summary>
        /// The constructor throws if any of these three dependencies is null, so no member checks
        /// them again.
        /// </summary>
        private readonly INotificationEventsHandler _notificationEventsHandler;
        private readonly IEventBusService _eventBus;
        private readonly IEmailNotificationsProvider _emailNotificationsProvider;

        public NotificationService(INotificationEventsHandler notificationEventsHandler, IEventBusService eventBus, IEmailNotificationsProvider emailNotificationsProvider)
        {
            _notificationEventsHandler = notificationEventsHandler ?? throw new ArgumentException(nameof(notificationEventsHandler));
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
        }

        /// <summary>
        /// Throws before subscribing anything if the token is already cancelled. The same token is
        /// passed to all seven subscriptions and also gets a callback that logs when cancellation
        /// is requested.
        /// </summary>
        public void OnStarted(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            cancellationToken.Register(() => Log.Information("Cancellation Requested!"));

            _eventBus.SubscribeToScanCompletedEvent(ReportGeneratedEventHandler, cancellationToken);
            _eventBus.SubscribeToNewUserEvent(NewUserEventHandler, cancellationToken);
            _eventBus.SubscribeToUpdateUserEvent(UpdatedUserHandler, cancellationToken);
            _eventBus.SubscribeToResetPasswordEvent(ResetPasswordEventHandler, cancellationToken);
            _eventBus.SubscribeToResetPasswordCompletedEvent(ResetPasswordCompletedEventHandler, cancellationToken);
            _eventBus.SubscribeToObjectPostProcessedEvent(ObjectPostProcessedEventHandler, cancellationToken);
            _eventBus.SubscribeRpcToTestSmtpEvent(TestSmtpEventHandler, cancellationToken);
        }

        private async Task ReportGeneratedEventHandler(ReportGeneratedEvent reportGeneratedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var notificationsConfig = await GetEmailNotificationsConfig(cancellationToken).ConfigureAwait(false);
            // Comparing with true treats a missing section (null) the same as a disabled one, so
            // no email goes out unless the section is present and switched on.
            if (notificationsConfig.GeneratedReportNotificationsConfig?.IsEnabled != true)
            {
                return;
            }

            await _notificationEventsHandler.ProcessEvent(reportGeneratedEvent, EmailNotificationType.ReportGenerated, cancellationToken).ConfigureAwait(false);
        }

        private async Task NewUserEventHandler(NewUserEvent newUserRegisteredEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var notificationsConfig = await GetEmailNotificationsConfig(cancellationToken).ConfigureAwait(false);
            if (notificationsConfig.UserRequestNotificationsConfig?.IsEnabled != true)
            {
                return;
            }

            // Example: an event with IsUserRequestProcessed set to true is sent as
            // ProcessedUserRequest, and one with false is sent as NewUserRequest; both depend on
            // the same user-request settings section.
            var emailNotificationType = newUserRegisteredEvent.IsUserRequestProcessed ? EmailNotificationType.ProcessedUserRequest : EmailNotificationType.NewUserRequest;
            await _notificationEventsHandler.ProcessEvent(newUserRegisteredEvent, emailNotificationType, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the report, new-user and blocked-file handlers, the user-update handler and both
        /// password handlers read no settings and always forward the event.
        /// </summary>
        private async Task UpdatedUserHandler(UpdatedUserEvent updateUserEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _notificationEventsHandler.ProcessEvent(updateUserEvent, EmailNotificationType.UpdatedUser, cancellationToken).ConfigureAwait(false);
        }

        private async Task ResetPasswordEventHandler(ResetPasswordEvent resetPasswordEvent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _notificationEventsHandler.ProcessEvent(resetPasswordEvent, EmailNotificationType.ResetPassword, cancellationToken).ConfigureAwait(false);
        }

        private async Task ResetPasswordCompletedEventHandler(ResetPasswordCompletedEvent resetPasswordCompletedEvent, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _notificationEventsHandler.ProcessEvent(resetPasswordCompletedEvent, EmailNotificationType.ResetPasswordCompleted, cancellationToken).ConfigureAwait(false);
        }

        private async Task ObjectPostProcessedEventHandler(ObjectPostProcessedEvent objectPostProcessedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var notificationsConfig = await GetEmailNotificationsConfig(cancellationToken).ConfigureAwait(false);
            // Both conditions must hold to send: blocked-file notifications enabled and the
            // object's post-processed status equal to Blocked. Any other status, or a missing or
            // disabled section, returns without sending.
            if (notificationsConfig.BlockedFileNotificationsConfig?.IsEnabled != true ||
                objectPostProcessedEvent.PostProcessedFileStatus != PostProcessedObjectStatus.Blocked)
            {
                return;
            }

            await _notificationEventsHandler.ProcessEvent(objectPostProcessedEvent, EmailNotificationType.BlockedFile, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Answers the RPC with Fail when the connection test returns false and with Success
        /// otherwise. Exceptions from the test are not caught here, so they propagate to the caller
        /// that invoked the handler.
        /// </summary>
        private async Task<RpcResponse> TestSmtpEventHandler(TestSmtpRpcEvent testSmtpEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var isSuccessful = await _notificationEventsHandler.TestSmtpConnection(testSmtpEvent, cancellationToken).ConfigureAwait(false);
            if (!isSuccessful)
            {
                return new RpcResponse { Result = RpcResponse.ResultType.Fail };
            }

            return new RpcResponse { Result = RpcResponse.ResultType.Success };
        }

        /// <summary>
        /// Asks the provider for the settings on every gated event instead of keeping a copy in
        /// this class.
        /// </summary>
        private Task<EmailNotificationsConfig> GetEmailNotificationsConfig(CancellationToken cancellationToken)
        {
            return _emailNotificationsProvider.GetFirst(cancellationToken);
        }
    }
}
