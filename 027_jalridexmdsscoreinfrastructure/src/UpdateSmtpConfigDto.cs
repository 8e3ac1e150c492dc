/*
 * Holds an SMTP settings update that includes the password but no Id; all properties are required
 * and init-only.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class UpdateSmtpConfigDto
{
    public required string Host { get; init; }
    public required string BaseUrl { get; init; }
    public required int Port { get; init; }
    public required string SenderAddress { get; init; }
    public required string SenderName { get; init; }
    public required string Domain { get; init; }
    public required string Username { get; init; }
    public required string Password { get; init; }
    public required SecureSocketOption SecureSocketOption { get; init; }
    public required bool IgnoreCertWarnings { get; init; }
    public required bool IsSmtpEnabled { get; init; }
}
