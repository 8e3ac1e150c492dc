/*
 * Entry point for a received notification event. It loads the first SMTP configuration and returns
 * silently if there is none or if it is disabled. Otherwise it picks a handler for the
 * notification type, runs it and writes the outcome to the notification log. It also tests an SMTP
 * configuration that arrives over RPC and returns the result.
 */
namespace jalridex.mdcs.notification.service
{
    using jalridex.mdss.eventbus.common;
		
	using jalridex.mdcs.logging.client;
	using jalridex.mdcs.data.layer;
	using jalridex.mdcs.models;
	using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
	using AuditLogLevel = jalridex.mdss.core.infrastructure.AuditLogLevel;

	using System.Threading.Tasks;
	using System.Threading;
	using System;

	using jalridex.mdss.eventbus;

	using Serilog;

	public sealed class NotificationEventsHandler : INotificationEventsHandler
	{
		private readonly IEventHandlerFactory _eventHandlerFactory;
		private readonly ISmtpProvider _smtpProvider;
		private readonly INotificationLogService _notificationLogService;
		private readonly ISmtpConfigTester _smtpConfigTester;

		public NotificationEventsHandler(IEventHandlerFactory eventHandlerFactory, ISmtpProvider smtpProvider, INotificationLogService notificationLogService, ISmtpConfigTester smtpConfigTester)
		{
			_eventHandlerFactory = eventHandlerFactory ?? throw new ArgumentNullException(nameof(eventHandlerFactory));
			_smtpProvider = smtpProvider ?? throw new ArgumentNullException(nameof(smtpProvider));
			_notificationLogService = notificationLogService ?? throw new ArgumentNullException(nameof(notificationLogService));
			_smtpConfigTester = smtpConfigTester ?? throw new ArgumentNullException(nameof(smtpConfigTester));
		}

		public async Task ProcessEvent(EventBusInternalMessage eventBusInternalMessage, EmailNotificationType emailNotificationType, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			Smtp? firstSmtpConfig = await _smtpProvider.GetFirst(cancellationToken).ConfigureAwait(false);
			// Using != true covers both cases: a null config makes the expression null, which is
			// not true. Nothing is logged on this path.
			if (firstSmtpConfig?.IsSmtpEnabled != true)
			{
				return;
			}
			// The handler is created outside the try block, so an unsupported type's
			// ArgumentOutOfRangeException goes straight to the caller.
			IEventHandlerService emailHandler = _eventHandlerFactory.CreateEventHandlerService(emailNotificationType);
			try
			{
				SendNotificationResult result = await emailHandler.ProcessEvent(eventBusInternalMessage, firstSmtpConfig, cancellationToken).ConfigureAwait(false);
				// A success is logged at Info with the handler's result, under the log type
				// converted from the email type.
				await _notificationLogService.LogSendEmailNotifications(EmailNotificationTypeToEmailNotificationLogTypeConverter.Convert(emailNotificationType), result, AuditLogLevel.Info, cancellationToken).ConfigureAwait(false);
			}
			catch (FailedToProcessNotificationEventException ex)
			{
				Log.Error(ex, "Failed to process event");
				// No result exists after a failure, so an empty SendNotificationResult is recorded
				// at Error level.
				await _notificationLogService.LogSendEmailNotifications(EmailNotificationTypeToEmailNotificationLogTypeConverter.Convert(emailNotificationType), new SendNotificationResult(), AuditLogLevel.Error, cancellationToken).ConfigureAwait(false);
			}
			
		}

		public async Task<bool> TestSmtpConnection(TestSmtpRpcEvent testSmtpEvent, CancellationToken cancellationToken)
		{
			// The RPC message is converted to an Smtp object and tested against the given
			// recipient, and the tester's boolean is returned unchanged.
			bool result = await _smtpConfigTester
				.TestSmtpConfig(SmtpRpcMessageToSmtpConverter.ConvertToSmtp(testSmtpEvent.SmtpConfiguration), testSmtpEvent.Recipient,
								cancellationToken).ConfigureAwait(false);
			return result;
		}
	}
}
