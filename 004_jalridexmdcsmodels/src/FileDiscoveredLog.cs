/*
 * Builds system-raised audit entries for a file found by a scan on a storage, using the caller's
 * level to pick success or failure wording.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

/// <summary>
/// Stored fields with no matching property are skipped on read instead of causing an error.
/// </summary>
[BsonIgnoreExtraElements]
public sealed class FileDiscoveredLog : AuditLog
{
    public static FileDiscoveredLog CreateLog(Storage storage, Scan scan, File file, AuditLogLevel auditLogLevel)
    {
        return new FileDiscoveredLog
        {
            UserId = System,
            UserName = System,
            Category = CategoryType.Processes,
            LogType = LogType.FileDiscovered,
            LogAuditLogLevel = auditLogLevel,
            Details = auditLogLevel != AuditLogLevel.Error
                ? $"File {file.Path} from storage {storage.GetAuditLogInfo()} was discovered by {scan.GetScanName()}"
                  + GetNewFilesScanConfigHandlingType(scan, storage) + "."
                : $"Unable to discover file {file.Path} from storage {storage.GetAuditLogInfo()} by {scan.GetScanName()}",
            TimeStamp = DateTime.UtcNow
        };
    }

    private static string GetNewFilesScanConfigHandlingType(Scan scan, Storage storage)
    {
        // Only NewFiles scans append the discovery mode, read from the storage's
        // NewFilesScanConfig, which must then be non-null. The result, such as " (Discovery mode:
        // H)", is placed before the final period.
        if (scan.ScanType != ScanType.NewFiles)
        {
            return string.Empty;
        }
        
        return $" (Discovery mode: {storage.ScanConfig.NewFilesScanConfig.HandlingType})";
   }
}
