/*
 * Maps each email notification type to a new handler object and gives it only the providers and
 * factories that handler needs. The constructor takes all seven dependencies once and rejects null
 * for each of them. Every handler it builds therefore shares the same dependency instances, while
 * no handler object is reused across calls.
 */
namespace jalridex.mdcs.notification.service
{
	using jalridex.mdcs.common;
	using jalridex.mdcs.data.layer;
	using jalridex.mdcs.smtp;

	using System;

	public sealed class EventHandlerFactory : IEventHandlerFactory
	{
		private readonly IScanProvider _scanProvider;
		private readonly IUserProvider _userProvider;
		private readonly IManagedAesFactory _managedAesFactory;
		private readonly IMailDeliveryFactory _mailDeliveryFactory;
		private readonly IEmailNotificationsProvider _emailNotificationsProvider;
		private readonly IFileProvider _fileProvider;
		private readonly IEmailDetailsFactory _emailDetailsFactory;

		/// <summary>
		/// The parameter order here differs from the field order and from the order each handler
		/// takes its arguments, so match arguments by name when editing.
		/// </summary>
		public EventHandlerFactory(IScanProvider scanProvider,
								   IUserProvider userProvider,
								   IFileProvider fileProvider,
								   IMailDeliveryFactory mailDeliveryFactory,
								   IManagedAesFactory managedAesFactory,
								   IEmailNotificationsProvider emailNotificationsProvider,
								   IEmailDetailsFactory emailDetailsFactory)
		{
			_scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
			_userProvider = userProvider ?? throw new ArgumentNullException(nameof(userProvider));
			_fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
			_managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
			_mailDeliveryFactory = mailDeliveryFactory ?? throw new ArgumentNullException(nameof(mailDeliveryFactory));
			_emailNotificationsProvider = emailNotificationsProvider ?? throw new ArgumentNullException(nameof(emailNotificationsProvider));
			_emailDetailsFactory = emailDetailsFactory ?? throw new ArgumentNullException(nameof(emailDetailsFactory));
		}

		/// <summary>
		/// Only the ReportGenerated handler gets the scan provider, and only the BlockedFile
		/// handler gets the file provider. Those two are also the only handlers that receive the
		/// email notifications provider. Any type without an arm, such as a newly added enum value,
		/// throws ArgumentOutOfRangeException without a parameter name. NotificationEventsHandler
		/// calls this outside its try block, so that exception reaches its caller.
		/// </summary>
		public IEventHandlerService CreateEventHandlerService(EmailNotificationType emailType) => emailType switch
		{
			EmailNotificationType.ReportGenerated => new ReportGeneratedEventHandler(_scanProvider, _userProvider, _managedAesFactory, _mailDeliveryFactory, _emailNotificationsProvider, _emailDetailsFactory),
			EmailNotificationType.NewUserRegistered => new NewUserRegisteredEventHandler(_userProvider, _managedAesFactory, _mailDeliveryFactory, _emailDetailsFactory),
			EmailNotificationType.NewUserRequestProcessed => new NewUserRequestProcessedEventHandler(_userProvider, _managedAesFactory, _mailDeliveryFactory, _emailDetailsFactory),
			EmailNotificationType.ResetPassword => new ResetPasswordEventHandler(_userProvider, _managedAesFactory, _mailDeliveryFactory, _emailDetailsFactory),
			EmailNotificationType.ResetPasswordCompleted => new ResetPasswordCompletedEventHandler(_userProvider, _managedAesFactory, _mailDeliveryFactory, _emailDetailsFactory),
			EmailNotificationType.BlockedFile => new BlockedFileEventHandler(_fileProvider, _managedAesFactory, _mailDeliveryFactory, _userProvider, _emailNotificationsProvider, _emailDetailsFactory),
			EmailNotificationType.UpdatedUser => new UpdatedUserEventHandler(_managedAesFactory, _mailDeliveryFactory, _userProvider, _emailDetailsFactory),
			_ => throw new ArgumentOutOfRangeException()
		};
	}
}
