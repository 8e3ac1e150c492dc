/*
 * Event handlers that mail one user about a password reset or its completion. A shared base reads
 * the user id through the subclass, loads that user, asks the details factory for the template of
 * its notification type, and sends the template with a fixed subject. The two concrete handlers
 * differ only in the event type they cast to, the notification type and the subject.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using SendNotificationResult = jalridex.mdss.core.infrastructure.SendNotificationResult;
using jalridex.mdcs.smtp;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.notification.service;

/// <summary>Mails the user named by the event; the user must exist.</summary>
internal abstract class SingleUserEventHandler : EventHandlerService
{
    /// <summary>
    /// Fixed per subclass through the constructor. It selects the template and is passed on to
    /// SendNotification.
    /// </summary>
    private readonly EmailNotificationType _emailNotificationType;
    private readonly string _emailSubject;

    protected SingleUserEventHandler(IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory,
        IEmailDetailsFactory emailDetailsFactory, EmailNotificationType emailNotificationType, string emailSubject)
        : base(managedAesFactory, mailDeliveryFactory, userProvider, emailDetailsFactory)
    {
        _emailNotificationType = emailNotificationType;
        _emailSubject = emailSubject;
    }

    /// <summary>
    /// Each subclass casts the message to its own event type, so passing a different event throws
    /// InvalidCastException.
    /// </summary>
    protected abstract string GetUserId(EventBusInternalMessage eventBusInternalMessage);

    public override async Task<SendNotificationResult> ProcessEvent(EventBusInternalMessage eventBusInternalMessage, Smtp smtpConfig, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before any lookup.
        cancellationToken.ThrowIfCancellationRequested();
        var userId = GetUserId(eventBusInternalMessage);
        // A missing user stops processing here with FailedToProcessNotificationEventException,
        // before any template is requested.
        var user = await UserProvider.GetById(userId, cancellationToken).ConfigureAwait(false)
                   ?? throw new FailedToProcessNotificationEventException($"Failed to send {_emailNotificationType} email notification - user {userId} not found");
        // The template comes from EmailDetailsFactory, which receives the event and the SMTP
        // settings as well as the kind.
        var template = await EmailDetailsFactory.GetEmailTemplate(_emailNotificationType, smtpConfig, eventBusInternalMessage, cancellationToken).ConfigureAwait(false);
        // The sole recipient is the user's stored Email, and the result of the inherited
        // SendNotification is returned unchanged.
        return await SendNotification(smtpConfig, template, _emailSubject, new List<string> { user.Email }, _emailNotificationType, cancellationToken).ConfigureAwait(false);
    }
}

internal sealed class ResetPasswordEventHandler : SingleUserEventHandler
{
    internal ResetPasswordEventHandler(IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IEmailDetailsFactory emailDetailsFactory)
        : base(userProvider, managedAesFactory, mailDeliveryFactory, emailDetailsFactory, EmailNotificationType.ResetPassword, EmailNotificationLocalizationMessage.ResetPasswordEmailSubject) { }

    protected override string GetUserId(EventBusInternalMessage eventBusInternalMessage) => ((ResetPasswordEvent)eventBusInternalMessage).UserId;
}

internal sealed class ResetPasswordCompletedEventHandler : SingleUserEventHandler
{
    internal ResetPasswordCompletedEventHandler(IUserProvider userProvider, IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory, IEmailDetailsFactory emailDetailsFactory)
        : base(userProvider, managedAesFactory, mailDeliveryFactory, emailDetailsFactory, EmailNotificationType.ResetPasswordCompleted, EmailNotificationLocalizationMessage.ResetPasswordCompletedEmailSubject) { }

    protected override string GetUserId(EventBusInternalMessage eventBusInternalMessage) => ((ResetPasswordCompletedEvent)eventBusInternalMessage).UserId;
}
