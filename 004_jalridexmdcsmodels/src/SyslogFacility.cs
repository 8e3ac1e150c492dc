/*
 * Syslog facility names, numbered by declaration order.
 */
namespace jalridex.mdcs.models;

/// <summary>
/// Values are the RFC 5424 facility codes (0 to 23).
/// </summary>
public enum SyslogFacility
{
    /// <summary>
    /// No explicit values, so position is the code: KernelMessages is 0, LocalUse0 is 16 and
    /// LocalUse7 is 23. Inserting or reordering members changes the codes.
    /// </summary>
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
