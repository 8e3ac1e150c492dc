/*
 * Same eleven SMTP fields as SmtpVPackDto, but Port, SecureSocketOption and both flags are
 * nullable, so a missing value stays null instead of becoming 0 or false.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

[Serializable]
public class VPackSmtpParameters
{
    public string? Host { get; set; }
    public int? Port { get; set; }
    public string? BaseUrl { get; set; }
    public string? SenderAddress { get; set; }
    public string? SenderName { get; set; }
    public string? Domain { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public SecureSocketOption? SecureSocketOption { get; set; }
    public bool? IgnoreCertWarnings { get; set; }
    public bool? IsSmtpEnabled { get; set; }
}
