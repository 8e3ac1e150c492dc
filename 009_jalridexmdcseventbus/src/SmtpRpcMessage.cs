/*
 * Immutable SMTP settings carried inside TestSmtpRpcEvent. As a record, it compares by value. The
 * strings start as null, and null! only silences nullable warnings, so a sender that omits one
 * leaves it null.
 */
namespace jalridex.mdcs.eventbus
{
    public sealed record SmtpRpcMessage
    {
        public string Host { get; init; } = null!;
        public string BaseUrl { get; init; } = null!;
        public int Port { get; init; }
        public string SenderAddress { get; init; } = null!;
        public string SenderName { get; init; } = null!;
        public string Domain { get; init; } = null!;
        public string Username { get; init; } = null!;
        public string Password { get; init; } = null!;
        public int SecureSocketOption { get; init; }
        public bool IgnoreCertWarnings { get; init; }
        public bool IsSmtpEnabled { get; init; }
    };
}
