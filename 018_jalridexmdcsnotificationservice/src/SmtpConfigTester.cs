/*
 * Interface and implementation for checking SMTP settings by really sending mail. The tester
 * builds one fixed plain-text message and passes it, together with the AES factory and the
 * settings, to a mail delivery created for this call alone.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smtp;
using MimeKit;
using Serilog;

namespace jalridex.mdcs.notification.service;

public interface ISmtpConfigTester
{
    Task<bool> TestSmtpConfig(Smtp smtpConfig, string recipient, CancellationToken cancellationToken = default);
}

/// <summary>Sends a short test mail to the recipient through the given settings; false when it cannot be delivered.</summary>
public sealed class SmtpConfigTester : ISmtpConfigTester
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly IMailDeliveryFactory _mailDeliveryFactory;

    public SmtpConfigTester(IManagedAesFactory managedAesFactory, IMailDeliveryFactory mailDeliveryFactory)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _mailDeliveryFactory = mailDeliveryFactory ?? throw new ArgumentNullException(nameof(mailDeliveryFactory));
    }

    public async Task<bool> TestSmtpConfig(Smtp smtpConfig, string recipient, CancellationToken cancellationToken = default)
    {
        // The sender fields come from the settings being tested, while the recipient is whatever
        // the caller passes.
        var message = new EmailMessage
        {
            Content = new TextPart("plain") { Text = "This is a test message to verify the SMTP settings." },
            RecipientAddress = recipient,
            SenderAddress = smtpConfig.SenderAddress,
            SenderName = smtpConfig.SenderName,
            Subject = "SMTP settings test"
        };
        try
        {
            // A new delivery object is built for each test from the AES factory, the settings and
            // the message, then sent.
            await _mailDeliveryFactory.CreateMailDelivery(_managedAesFactory, smtpConfig, message).SendAsync(cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "SMTP configuration test failed for host {host}:{port}", smtpConfig.Host, smtpConfig.Port);
            return false;
        }
    }
}
