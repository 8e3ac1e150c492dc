/*
 * Sends one EmailMessage over SMTP with MailKit. SendAsync gets a connected and, when configured,
 * authenticated client from ConnectAsync, sends the message, then quits. The client is disposed
 * even when a step throws.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace jalridex.mdcs.smtp;

public sealed class MailDelivery : IMailDelivery
{
    private readonly IManagedAesFactory _managedAesFactory;
    private readonly Smtp _smtpConfig;
    private readonly EmailMessage _emailMessage;

    public MailDelivery(IManagedAesFactory managedAesFactory, Smtp smtpConfig, EmailMessage emailMessage)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        _smtpConfig = smtpConfig ?? throw new ArgumentNullException(nameof(smtpConfig));
        _emailMessage = emailMessage ?? throw new ArgumentNullException(nameof(emailMessage));
    }

    public async Task SendAsync(CancellationToken cancellationToken = default)
    {
        using var client = await ConnectAsync(_managedAesFactory, _smtpConfig, cancellationToken).ConfigureAwait(false);
        await client.SendAsync(_emailMessage.ToMimeMessage(), cancellationToken).ConfigureAwait(false);
        // Passing true sends QUIT before the connection is closed.
        await client.DisconnectAsync(true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Connects (and authenticates when a user name is set; the stored password is AES-encrypted) to the configured server.</summary>
    public static async Task<SmtpClient> ConnectAsync(IManagedAesFactory managedAesFactory, Smtp smtpConfig, CancellationToken cancellationToken)
    {
        // The caller owns the returned client and must dispose it, as SendAsync does with using.
        var client = new SmtpClient();
        if (smtpConfig.IgnoreCertWarnings)
        {
            client.ServerCertificateValidationCallback = (_, _, _, _) => true;
        }
        if (!string.IsNullOrEmpty(smtpConfig.Domain))
        {
            // LocalDomain is the name the client announces in its HELO/EHLO greeting.
            client.LocalDomain = smtpConfig.Domain;
        }
        // The stored option is cast by its number, so its members must keep the same values as
        // MailKit's SecureSocketOptions.
        await client.ConnectAsync(smtpConfig.Host, smtpConfig.Port, (SecureSocketOptions)(int)smtpConfig.SecureSocketOption, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(smtpConfig.Username))
        {
            // Without a user name, authentication is skipped entirely. An empty stored password is
            // sent as empty instead of being decrypted.
            var password = string.IsNullOrEmpty(smtpConfig.Password) ? string.Empty : managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(smtpConfig.Password);
            await client.AuthenticateAsync(smtpConfig.Username, password, cancellationToken).ConfigureAwait(false);
        }
        return client;
    }
}
