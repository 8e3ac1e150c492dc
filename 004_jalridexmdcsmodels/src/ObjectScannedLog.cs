/*
 * Creates a system-attributed audit entry for one scanned object. The given level picks both
 * LogAuditLogLevel and a success or failure sentence.
 */
using MongoDB.Bson.Serialization.Attributes;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models;

[BsonIgnoreExtraElements]
public sealed class ObjectScannedLog : AuditLog
{
    public static ObjectScannedLog CreateLog(Storage storage, Scan scan, File file, AuditLogLevel auditLogLevel) => new()
    {
        UserId = AuditLog.System,
        UserName = AuditLog.System,
        Category = CategoryType.Processes,
        Details = GetDetails(file, storage, scan, auditLogLevel),
        LogType = LogType.FileScanned,
        LogAuditLogLevel = auditLogLevel,
        TimeStamp = DateTime.UtcNow
    };

    /// <summary>
    /// Only Error yields the failure text. Any other level, such as a warning, still reports a
    /// successful scan.
    /// </summary>
    private static String GetDetails(File file, Storage storage, Scan scan, AuditLogLevel auditLogLevel) =>
        auditLogLevel != AuditLogLevel.Error
            ? $"Object {file.GetLogInfo()} from storage {storage.GetLogInfo()} was successfully scanned by scan {scan.GetLogInfo()}."
            : $"Unable to scan object {file.GetLogInfo()} from storage {storage.GetLogInfo()} by scan {scan.GetLogInfo()}.";
}
