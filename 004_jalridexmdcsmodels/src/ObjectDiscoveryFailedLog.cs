/*
 * Builds a system-attributed audit entry for an object that could not be discovered. The details
 * name the object, storage and scan, add the discovery mode for real-time scans, and end with the
 * given reason.
 */
using MongoDB.Bson.Serialization.Attributes;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models;

[BsonIgnoreExtraElements]
public sealed class ObjectDiscoveryFailedLog : AuditLog
{
    /// <summary>
    /// The level defaults to Error. The timestamp is taken in UTC when the log is created.
    /// </summary>
    public static ObjectDiscoveryFailedLog CreateLog(Storage storage, Scan scan, String objectId, String objectPath, String failedReason, AuditLogLevel auditLogLevel = AuditLogLevel.Error) =>
        new()
        {
            UserId = AuditLog.System,
            UserName = AuditLog.System,
            Category = CategoryType.Processes,
            LogType = LogType.FileDiscoveryFailed,
            LogAuditLogLevel = auditLogLevel,
            Details = $"Unable to discover object with ID {objectId} with path {objectPath} from storage {storage.GetLogInfo()} by scan {scan.GetLogInfo()}{GetRealTimeScanConfigHandlingType(scan, storage)}. Reason: {failedReason}",
            TimeStamp = DateTime.UtcNow
        };


    /// <summary>
    /// Only for ScanType.RealTime does this read storage.ScanConfig.RealTimeScanConfig, which must
    /// then be non-null. For example, it yields " (Discovery mode: X)". Other scan types add an
    /// empty string.
    /// </summary>
    private static String GetRealTimeScanConfigHandlingType(Scan scan, Storage storage) => scan.ScanType == ScanType.RealTime ? $" (Discovery mode: {storage.ScanConfig.RealTimeScanConfig.HandlingType})" : String.Empty;
}
