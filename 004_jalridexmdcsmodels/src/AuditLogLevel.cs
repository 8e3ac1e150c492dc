namespace jalridex.mdcs.models;

/// <summary>
/// Severity levels for audit log entries, ordered from Debug through Error.
/// </summary>
public enum AuditLogLevel
{
    Debug,
    Info,
    Warn,
    Error,
}
