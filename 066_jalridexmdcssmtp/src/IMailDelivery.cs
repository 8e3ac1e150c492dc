/*
 * Sends one message through a delivery object. The factory binds an AES factory, the SMTP settings
 * and the message into a MailDelivery, whose SendAsync delivers that message once per call.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.smtp;

public interface IMailDelivery
{
    Task SendAsync(CancellationToken cancellationToken = default);
}

public interface IMailDeliveryFactory
{
    IMailDelivery CreateMailDelivery(IManagedAesFactory managedAesFactory, Smtp smtpConfig, EmailMessage emailMessage);
}

public sealed class MailDeliveryFactory : IMailDeliveryFactory
{
    public IMailDelivery CreateMailDelivery(IManagedAesFactory managedAesFactory, Smtp smtpConfig, EmailMessage emailMessage) =>
        new MailDelivery(managedAesFactory, smtpConfig, emailMessage);
}
