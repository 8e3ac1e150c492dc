/*
 * Carries SMTP connection, sender and credential settings as one immutable value, whose init-only
 * properties are set only while the object is created.
 */
namespace jalridex.mdss.eventbus;

/// <summary>
/// As a sealed record, two instances are equal when all eleven properties match, and a
/// with-expression copies one with chosen properties changed.
/// </summary>
public sealed record SmtpRpcMessage
{
    public string Host { get; init; }
    public string BaseUrl { get; init; }
    public int Port { get; init; }
    public string SenderAddress { get; init; }
    public string SenderName { get; init; }
    public string Domain { get; init; }
    public string Username { get; init; }
    public string Password { get; init; }
    public int SecureSocketOption { get; init; }
    public bool IgnoreCertWarnings { get; init; }
    public bool IsSmtpEnabled { get; init; }
}
