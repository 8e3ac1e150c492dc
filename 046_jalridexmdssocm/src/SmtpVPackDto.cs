/*
 * Holds the SMTP settings carried in a vpack and decides whether a stored copy differs from a new
 * one. NeedsUpdate reports a change if any of its four field groups differs. It checks the groups
 * in order and stops at the first difference, and all eleven fields take part.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

[Serializable]
public class SmtpVPackDto
{
    public string? Host { get; set; }
    public int Port { get; set; }
    public string? BaseUrl { get; set; }
    public string? SenderAddress { get; set; }
    public string? SenderName { get; set; }
    public string? Domain { get; set; }
    public string? Username { get; set; }
    public string? Password { get; set; }
    public SecureSocketOption SecureSocketOption { get; set; }
    public bool IgnoreCertWarnings { get; set; }
    public bool IsSmtpEnabled { get; set; }
}

public static class SmtpVPackDtoExtensions
{
    public static bool NeedsUpdate(this SmtpVPackDto current, SmtpVPackDto updated)
    {
        // Status is checked first, so a change to IsSmtpEnabled alone returns true without
        // comparing the rest.
        return StatusSettingsChanged(current, updated) ||
               ServerSettingsChanged(current, updated) ||
               SenderSettingsChanged(current, updated) ||
               ConnectionSettingsChanged(current, updated);
    }

    private static bool ServerSettingsChanged(SmtpVPackDto current, SmtpVPackDto updated)
    {
        // String != is ordinal and case-sensitive, and null differs from empty. Host "smtp"
        // against "SMTP", or null against "", both count as changed.
        return current.Host != updated.Host ||
               current.Port != updated.Port ||
               current.Domain != updated.Domain;
    }

    private static bool SenderSettingsChanged(SmtpVPackDto current, SmtpVPackDto updated)
    {
        return current.SenderAddress != updated.SenderAddress ||
               current.SenderName != updated.SenderName ||
               current.Username != updated.Username ||
               current.Password != updated.Password;
    }

    private static bool ConnectionSettingsChanged(SmtpVPackDto current, SmtpVPackDto updated)
    {
        // SecureSocketOption is compared as an enum value, so any different option counts as a
        // change.
        return current.SecureSocketOption != updated.SecureSocketOption ||
               current.IgnoreCertWarnings != updated.IgnoreCertWarnings ||
               current.BaseUrl != updated.BaseUrl;
    }

    private static bool StatusSettingsChanged(SmtpVPackDto current, SmtpVPackDto updated)
    {
        return current.IsSmtpEnabled != updated.IsSmtpEnabled;
    }
}
