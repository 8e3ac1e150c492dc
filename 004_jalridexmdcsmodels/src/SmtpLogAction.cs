namespace jalridex.mdcs.models;

/// <summary>
/// SMTP setting changes that get logged: enable, disable or update.
/// </summary>
public enum SmtpLogAction
{
    Enable,
    Disable,
    Update
}
