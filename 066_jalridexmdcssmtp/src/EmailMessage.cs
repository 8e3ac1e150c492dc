/*
 * Holds one outgoing mail and turns it into a MimeKit message with a single sender and a single
 * recipient. A null sender name becomes empty, and MailboxAddress.Parse throws on a malformed
 * recipient address.
 */
using MimeKit;

namespace jalridex.mdcs.smtp;

public sealed class EmailMessage
{
    public MimeEntity Content { get; init; }
    public string RecipientAddress { get; init; }
    public string SenderAddress { get; init; }
    public string SenderName { get; init; }
    public string Subject { get; init; }

    public MimeMessage ToMimeMessage()
    {
        var message = new MimeMessage { Subject = Subject, Body = Content };
        message.From.Add(new MailboxAddress(SenderName ?? string.Empty, SenderAddress));
        message.To.Add(MailboxAddress.Parse(RecipientAddress));
        return message;
    }
}
