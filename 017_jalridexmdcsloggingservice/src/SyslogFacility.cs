namespace jalridex.mdcs.logging.service;

/// <summary>
/// Syslog facility of an external logger; each value is its protocol code (0-23).
/// </summary>
public enum SyslogFacility
{
    Kern,
    User,
    Mail,
    Daemon,
    Auth,
    Syslog,
    Lpr,
    News,
    Uucp,
    Cron,
    Authpriv,
    Ftp,
    Ntp,
    LogAudit,
    LogAlert,
    Cron2,
    Local0,
    Local1,
    Local2,
    Local3,
    Local4,
    Local5,
    Local6,
    Local7
}
