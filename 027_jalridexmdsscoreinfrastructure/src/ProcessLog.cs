/*
 * Builds the audit entry for a scan's lifecycle event on a storage, always attributed to "System".
 * CreateLog splices the scan's and the storage's log-info templates around a {ScanType}
 * placeholder and lines the tokens up in the same order. GetLogType turns the action into the
 * entry's log type.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class ProcessLog : LogMessageDto
{
    public static ProcessLog CreateLog(NewStorage storage, ScanDto scan, ProcessActionType processActionType, AuditLogLevel logLevel)
    {
        var scanLogInfo = scan.GetLogInfo();
        var storageLogInfo = storage.GetLogInfo();

        // Token order must follow placeholder order in the template below: scan tokens, then the
        // action, then storage tokens. The action is lowercased, so Completed becomes "completed"
        // and fills {ScanType}.
        object[] tokens =
        [
            ..scanLogInfo.DataObjects, processActionType.ToString().ToLower(System.Globalization.CultureInfo.CurrentCulture), ..storageLogInfo.DataObjects,
        ];

       var template = "Scan " + scanLogInfo.Template + " {ScanType} for storage " + storageLogInfo.Template;

        return new ProcessLog
        {
            UserId = "System",
            UserName = "System",
            Category = CategoryType.ScanActivities,
            LogType = GetLogType(processActionType),
            LogAuditLogLevel = logLevel,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = new LogTemplate {Template = template, Tokens = tokens},
        };
    }

    /// <summary>
    /// Only the known actions map to a log type; any other value throws rather than writing an
    /// untyped entry.
    /// </summary>
    private static LogType GetLogType(ProcessActionType processActionType) => processActionType switch
    {
        ProcessActionType.Started => LogType.ProcessStarted,
        ProcessActionType.Completed => LogType.ProcessCompleted,
        ProcessActionType.Failed => LogType.ProcessFailed,
        ProcessActionType.Cancelled => LogType.ProcessCancelled,
        ProcessActionType.Stopped => LogType.ProcessStopped,
        _ => throw new ArgumentOutOfRangeException(nameof(processActionType), processActionType, null),
    };
}
