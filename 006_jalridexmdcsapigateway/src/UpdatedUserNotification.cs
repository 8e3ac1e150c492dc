/*
 * Turns an in-process notice about a changed user into an UpdatedUserEvent published on the event
 * bus. The handler copies the user id, user name and recipient address across. It turns the
 * changed property into its display label through GetNameOfUpdatedUserProperty.
 */
using MediatR;
using jalridex.mdcs.eventbus;


namespace jalridex.mdcs.api.gateway
{
    internal sealed class UpdatedUserNotification : INotification
    {
        public string UserId { get; init; }

        public string UserName { get; init; }

        public UpdatedUserProperty UpdatedUserProperty { get; init; }

        public string EmailAddressToUse { get; init; }
    }

    /// <summary>
    /// Tells the notification service (018) over the bus, which mails the user about the change.
    /// </summary>
    internal sealed class UpdatedUserNotificationHandler : INotificationHandler<UpdatedUserNotification>
    {
        private readonly IEventBusService _eventBusService;

        public UpdatedUserNotificationHandler(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task Handle(UpdatedUserNotification notification, CancellationToken cancellationToken)
        {
            // Cancellation is tested once here; after this the token is only handed on to Publish.
            cancellationToken.ThrowIfCancellationRequested();

            // A property other than FullName, Password or Email makes the label lookup throw, so
            // no event is published for it.
            await _eventBusService.Publish(new UpdatedUserEvent
            {
                UserId = notification.UserId,
                Username = notification.UserName,
                ChangedProperty = notification.UpdatedUserProperty.GetNameOfUpdatedUserProperty(),
                EmailAddressToUse = notification.EmailAddressToUse
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
