/*
 * Holds SMTP settings without an Id or password; all properties are required and fixed after
 * construction.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class SmtpConfigDto
{
    public required string Host { get; init; }
    public required string BaseUrl { get; init; }
    public required int Port { get; init; }
    public required string SenderAddress { get; init; }
    public required string SenderName { get; init; }
    public required string Domain { get; init; }
    public required string Username { get; init; }
    public required SecureSocketOption SecureSocketOption { get; init; }
    public required bool IgnoreCertWarnings { get; init; }
    public required bool IsSmtpEnabled { get; init; }
}
