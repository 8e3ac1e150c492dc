/*
 * Result of an SMTP import: saved, or no existing SMTP configuration found.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class ImportSmtpCommandResponse
{
    internal enum ImportSmtpResult
    {
        Success,
        NotFound
    }

    internal ImportSmtpResult SmtpResult { get; init; }
}
