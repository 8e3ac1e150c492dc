/*
 * Turns an in-process MediatR notification about a changed user into an UpdatedUserEvent on the
 * event bus. The handler copies the user id, name and email address, and converts the
 * changed-property enum to a display name through GetNameOfUpdatedUserProperty. It also adds the
 * tenant id that IEventBusTenantProvider holds at publish time.
 */
using MediatR;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

internal sealed class UpdatedUserNotification : INotification
{
    public required string UserId { get; init; }

    public required string UserName { get; init; }

    public UpdatedUserProperty UpdatedUserProperty { get; init; }

    public required string EmailAddressToUse { get; init; }
}

internal sealed class UpdatedUserNotificationHandler : INotificationHandler<UpdatedUserNotification>
{
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public UpdatedUserNotificationHandler(IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        // Both dependencies are null-checked once here, so Handle can use them without further
        // checks.
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task Handle(UpdatedUserNotification notification, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.PublishUpdatedUserEvent(new UpdatedUserEvent
        {
            UserId = notification.UserId,
            Username = notification.UserName,
            ChangedProperty = notification.UpdatedUserProperty.GetNameOfUpdatedUserProperty(),
            EmailAddressToUse = notification.EmailAddressToUse,
            TenantId = _eventBusTenantProvider.TenantId
        },
        cancellationToken);
    }
}

internal static class UpdatedUserPropertyExtensions
{
    /// <summary>
    /// Maps each of the five listed UpdatedUserProperty values to a readable name; for example,
    /// AccountSecurity becomes Account Security. Any other value throws
    /// ArgumentOutOfRangeException, and the exception surfaces through Handle before anything is
    /// published.
    /// </summary>
    public static string GetNameOfUpdatedUserProperty(this UpdatedUserProperty updatedUserProperty)
    {
        return updatedUserProperty switch
        {
            UpdatedUserProperty.FullName => "Full Name",
            UpdatedUserProperty.Password => "Password",
            UpdatedUserProperty.Email => "Email",
            UpdatedUserProperty.Role => "Role",
            UpdatedUserProperty.AccountSecurity => "Account Security",
            _ => throw new ArgumentOutOfRangeException(nameof(updatedUserProperty), updatedUserProperty, null),
        };
    }
}
