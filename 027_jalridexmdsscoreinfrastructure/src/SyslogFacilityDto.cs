namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Syslog facilities in their protocol order, so each value equals its facility code (0-23).
/// </summary>
public enum SyslogFacilityDto
{
    KernelMessages,
    UserLevelMessages,
    MailSystem,
    SystemDaemons,
    SecurityOrAuthorizationMessages1,
    InternalMessages,
    LinePrinterSubsystem,
    NetworkNewsSubsystem,
    UUCPSubsystem,
    ClockDaemon1,
    SecurityOrAuthorizationMessages2,
    FTPDaemon,
    NTPSubsystem,
    LogAudit,
    LogAlert,
    ClockDaemon2,
    LocalUse0,
    LocalUse1,
    LocalUse2,
    LocalUse3,
    LocalUse4,
    LocalUse5,
    LocalUse6,
    LocalUse7
}
