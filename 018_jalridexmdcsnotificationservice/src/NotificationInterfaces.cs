/*
 * Contracts and exception types of the notification service: a startup hook, a factory that picks
 * an event handler for each email kind, and a source of recipient addresses and rendered MIME
 * templates.
 */
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using MimeKit;

namespace jalridex.mdcs.notification.service;

public interface INotificationService
{
    void OnStarted(CancellationToken cancellationToken = default);
}

public interface IEventHandlerFactory
{
    IEventHandlerService CreateEventHandlerService(EmailNotificationType emailType);
}

public interface IEmailDetailsFactory
{
    Task<IEnumerable<string>> GetRegisteredUsersEmails(CancellationToken cancellationToken = default);
    Task<MimeEntity> GetEmailTemplate(EmailNotificationType emailNotificationType, Smtp smtpConfig, EventBusInternalMessage eventBusInternalMessage, CancellationToken cancellationToken = default);
}

/// <summary>
/// The email builders throw this when a template cannot be built, carrying only the text of the
/// underlying error.
/// </summary>
public sealed class FailedToCreateEmailTemplateException : Exception
{
    public FailedToCreateEmailTemplateException(string message) : base(message) { }
}

public sealed class FailedToProcessNotificationEventException : Exception
{
    public FailedToProcessNotificationEventException(string message) : base(message) { }
}
