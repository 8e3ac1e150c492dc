/*
 * Change made to SMTP settings: enable, disable or update.
 */
namespace jalridex.mdss.core.infrastructure;

public enum SmtpLogAction
{
    Enable,
    Disable,
    Update,
}
